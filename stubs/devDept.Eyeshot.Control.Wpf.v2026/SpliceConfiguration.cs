// Stand-in for devDept Eyeshot 2026 (devDept.Eyeshot.Control): the members the splice configuration view calls.
namespace devDept.Eyeshot.Control
{
    public partial class Workspace
    {
        /// <summary>Whether the control asks the graphics card for anti-aliasing (the stand-in draws nothing).</summary>
        public bool AskForAntiAliasing { get; set; }

        /// <summary>Whether edges are drawn anti-aliased.</summary>
        public bool AntiAliasing { get; set; }

        /// <summary>Fits the camera's clipping planes to the model (nothing to fit in the stand-in).</summary>
        public void AdjustNearAndFarPlanes() { }
    }
}
