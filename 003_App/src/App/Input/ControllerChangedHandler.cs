/*
 * Declares callbacks for a press, reported with its sender, and for a change of OrbitCamera
 * controller.
 */
namespace App.Input
{
    public delegate void PressedHandler(object sender);

    public delegate void ControllerChangedHandler(OrbitCamera controller);
}
