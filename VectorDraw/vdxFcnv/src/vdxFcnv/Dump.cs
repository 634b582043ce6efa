/*
 * Exposes a static StartUp property whose getter returns true on every call and whose setter
 * ignores the assigned value, so it holds no state.
 */
using RenderFormats.RenderView;
using RenderFormats.Profile;
using RenderFormats.XML;
using RenderFormats.WMF;
using RenderFormats.OBJ;

using VectorDraw;
using VectorDraw.Geometry;
using VectorDraw.Generics;
using VectorDraw.Serialize;
using VectorDraw.Professional.vdCollections;

using VectorDraw.Professional.vdObjects;

namespace vdxFcnv
{
    public static class Dump
    {
		public static bool StartUp
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
    }
}
