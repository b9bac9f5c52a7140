/*
 * Uses the base InputHandler's button, key and trigger dispatch unchanged.
 */
namespace App.Input
{
    internal sealed class DefaultInputHandler : InputHandler
    {
    }
}
