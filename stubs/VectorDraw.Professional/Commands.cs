// Stand-in for VectorDraw Professional: only the members this tree calls. Commands that change the
// drawing (move, scale, make block, select) act on the held entities; view commands do nothing.
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdObjects
{
    public class vdCommandAction
    {
        private readonly vdDocument document;

        public vdCommandAction(vdDocument document)
        {
            this.document = document;
        }

        public void Pan()
        {
        }

        public bool Zoom(string mode, object firstPoint, object secondPoint) => true;

        /// <summary>Moves the selected entities by the offset from one point to another.</summary>
        public bool CmdMove(vdSelection selection, gPoint from, gPoint to)
        {
            if (selection == null)
                return false;
            var matrix = new Matrix();
            matrix.TranslateMatrix(to.x - from.x, to.y - from.y, to.z - from.z);
            foreach (var figure in selection)
                figure.Transformby(matrix);
            return true;
        }

        /// <summary>Scales the selected entities about a base point.</summary>
        public bool CmdScale(vdSelection selection, gPoint basePoint, double scale, bool copy)
        {
            if (selection == null)
                return false;
            var matrix = new Matrix();
            matrix.TranslateMatrix(-basePoint.x, -basePoint.y, -basePoint.z);
            matrix.ScaleMatrix(scale, scale, scale);
            matrix.TranslateMatrix(basePoint.x, basePoint.y, basePoint.z);
            foreach (var figure in selection)
                figure.Transformby(matrix);
            return true;
        }

        /// <summary>Selects entities: "ALL" selects every entity of the active layout. The selection becomes the last one.</summary>
        public bool CmdSelect(string how)
        {
            var selection = new vdSelection();
            selection.SetUnRegisterDocument(document);
            if (how == "ALL")
                selection.AddRange(document.ActiveLayOut.Entities);
            document.Selections.Add(selection);
            return true;
        }

        /// <summary>Makes a block of the selected entities, its origin at basePoint, and puts an insert of it in their place.</summary>
        public vdBlock CmdMakeBlock(string blockName, gPoint basePoint, vdSelection selection)
        {
            var block = new vdBlock(document, blockName) { Origin = basePoint };
            var layout = document.ActiveLayOut;
            var matrix = new Matrix();
            matrix.TranslateMatrix(-basePoint.x, -basePoint.y, -basePoint.z);
            foreach (var figure in selection?.ToList() ?? Enumerable.Empty<vdFigure>().ToList())
            {
                layout.Entities.RemoveItem(figure);
                figure.Transformby(matrix);
                block.Entities.Add(figure);
            }
            document.Blocks.AddItem(block, true);
            layout.Entities.AddItem(new vdInsert(document, block, basePoint, 0, 1, 1, 1));
            return block;
        }
    }
}
