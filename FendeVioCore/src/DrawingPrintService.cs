/*
 * Prints a VectorDraw document through its model's printer. The view is first fitted to all
 * content, then landscape and full-extent printing and the colour palette are set, and finally the
 * preview dialog opens.
 */
using VectorDraw.Professional.vdObjects;
using VectorDraw.Render;

namespace FendeVioCore
{
public class DrawingPrintService
{
	public DrawingPrintService()
	{
	}
			
	public void PrintDrawing(vdDocument doc, bool displayPreview)
	{
		doc.Model.ZoomAll();

		vdPrint print = doc.Model.Printer;
		print.LandScape = true;
		print.PrintExtents();

		print.ColorPalette = vdRender.ColorDisplay.BlackBackGround;

		print.InitializePreviewFormProperties(showCopies: true, showPrinter: true, showQuality: true, showColors: false, showBackgroundColor: true);
		print.DialogPreview();
	}
}
}
