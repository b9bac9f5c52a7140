namespace App.Input
{
    public sealed class AsyncResult<TValue> : AsyncOperationBase<TValue> where TValue : class
    {
        public bool IsCompleted;
    }
}
