/*
 * Fixes the Eyeshot renderer for CAD views at a single compile-time value.
 */
using devDept.Eyeshot.Control;

namespace FendeVio.Modules.Main.UI.Cad
{
    public static class RendererSettings
    {
        private const rendererType RENDERER = rendererType.BigEngineOpenGL;

        public static rendererType Configured => RENDERER;
    }
}
