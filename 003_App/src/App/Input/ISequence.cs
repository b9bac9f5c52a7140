/*
 * Describes a sequence that can be stepped. TryAdvance takes the elapsed time and a speed and
 * reports through an out flag whether the sequence finished; the other members act on an index.
 */
namespace App.Input
{
    public interface ISequence
    {
        void TryAdvance(float elapsed, float speed, out bool finished);

        void Seek(int index);

        void Push(int index);

        void Pop(int index);

        void Remove(int index);
    }
}
