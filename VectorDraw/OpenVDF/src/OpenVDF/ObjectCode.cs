/*
 * Assigns integer codes to kinds of drawing object, numbered 1 through 22 in declaration order,
 * with COD_UNKNOWN set apart at 100 rather than following on at 23.
 */
namespace OpenVDF
{
   using System;
   using System.Drawing.Design;
   using VectorDraw.Geometry;
   using VectorDraw.Generics;
   using VectorDraw.Render;
   using VectorDraw.Serialize;

   using gType = System.UInt32;
   public enum ObjectCode
   {
      COD_ARC = 1,
      COD_ATTRIB = 2,
      /// <summary>
      /// Shares the value 2 with COD_ATTRIB, so the two compare equal, cannot both label separate
      /// cases in one switch, and ToString on 2 yields only one of the names.
      /// </summary>
      COD_ATTRIBDEF = 2,
      COD_BLOCK = 3,
      COD_CIRCLE = 4,
      COD_INSERT = 5,
      COD_LAYER = 6,
      COD_LINE = 7,
      COD_POLYLINE = 8,
      COD_TEXT = 9,
      COD_TEXTSTYLE = 10,
      COD_ELLIPSE = 11,
      COD_RECT = 12,
      COD_IMAGE = 13,
      COD_DIMSTYLE = 14,
      COD_DIMENSION = 15,
      COD_XPROPERTY = 16,
      COD_POINT = 17,
      COD_3DFACE = 18,
      COD_POLYFACE = 19,
      COD_POLYHATCH = 20,
      COD_VIEWPORT = 21,
      COD_LAYOUT = 22,
      COD_UNKNOWN = 100
   }
}
