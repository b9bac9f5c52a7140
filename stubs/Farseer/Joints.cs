// Stands in for Farseer Physics' joints namespace (FarseerPhysics.Dynamics.Joints), which
// 005_EngineResources/src/EngineResources/AudioPlayControl.cs imports but does not use: no joint is simulated.
namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>Base of joints; the stand-in has none.</summary>
    public abstract class Joint
    {
    }
}
