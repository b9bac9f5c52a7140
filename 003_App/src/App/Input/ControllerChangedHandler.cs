namespace App.Input
{
    public delegate void ChangedHandler2(object sender);

    public delegate void ControllerChangedHandler(OrbitCamera controller);
}
