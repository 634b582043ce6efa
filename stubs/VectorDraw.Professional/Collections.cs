// Stand-in for VectorDraw Professional: only the members this tree calls.
using System;
using System.Collections.Generic;
using System.Linq;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Professional.vdCollections
{
    /// <summary>The entities of a layout, block or selection, in drawing order.</summary>
    public class vdEntities : List<vdFigure>
    {
        public bool AddItem(vdFigure figure)
        {
            if (figure == null)
                return false;
            Add(figure);
            return true;
        }

        public bool RemoveItem(vdFigure figure) => Remove(figure);

        public void InsertAt(int index, vdFigure figure) => Insert(index, figure);

        public void RemoveAll() => Clear();

        /// <summary>The extents of all entities.</summary>
        public Box GetBoundingBox(bool visibleOnly, bool ignoreFigures)
        {
            var box = new Box();
            foreach (var figure in this)
                box.AddBox(figure.BoundingBox);
            return box;
        }

        public Box GetBoundingBox() => GetBoundingBox(false, false);
    }

    /// <summary>A named table of a document (layers, blocks, styles), looked up without regard to case.</summary>
    public class vdNamedCollection<T> : List<T> where T : vdBaseObject
    {
        private readonly Func<T, string> nameOf;

        protected vdNamedCollection(Func<T, string> nameOf)
        {
            this.nameOf = nameOf;
        }

        internal vdDocument Document { get; set; }

        /// <summary>The item with this name, or null.</summary>
        public T FindName(string name) => this.FirstOrDefault(item => string.Equals(nameOf(item), name, StringComparison.OrdinalIgnoreCase));

        public new T Add(T item)
        {
            if (item.Document == null && Document != null)
                item.SetUnRegisterDocument(Document);
            base.Add(item);
            return item;
        }

        public bool AddItem(T item)
        {
            if (item == null || FindName(nameOf(item)) != null)
                return false;
            Add(item);
            return true;
        }

        public bool AddItem(T item, bool replace)
        {
            if (item == null)
                return false;
            var existing = FindName(nameOf(item));
            if (existing != null)
            {
                if (!replace)
                    return false;
                Remove(existing);
            }
            Add(item);
            return true;
        }

        public void RemoveAll() => Clear();
    }

    public class vdLayers : vdNamedCollection<vdLayer>
    {
        public vdLayers() : base(layer => layer.Name)
        {
        }

        public vdLayer Add(string name) => Add(new vdLayer(Document, name));
    }

    public class vdLineTypes : vdNamedCollection<vdLineType>
    {
        public vdLineTypes() : base(lineType => lineType.Name)
        {
        }
    }

    public class vdTextstyles : vdNamedCollection<vdTextstyle>
    {
        public vdTextstyles() : base(style => style.Name)
        {
        }
    }

    public class vdDimstyles : vdNamedCollection<vdDimstyle>
    {
        public vdDimstyles() : base(style => style.Name)
        {
        }

        /// <summary>Adds a style with this name, a copy of the first style's values.</summary>
        public vdDimstyle Add(string name)
        {
            var style = new vdDimstyle { Name = name };
            var template = Count > 0 ? this[0] : null;
            if (template != null)
            {
                style.TextHeight = template.TextHeight;
                style.ArrowSize = template.ArrowSize;
                style.DimLunit = template.DimLunit;
                style.TextStyle = template.TextStyle;
            }
            return Add(style);
        }
    }

    public class vdBlocks : vdNamedCollection<vdBlock>
    {
        public vdBlocks() : base(block => block.Name)
        {
        }

        /// <summary>Adds a block made of the model entities of another document; it replaces a block of that name when asked to.</summary>
        public vdBlock AddFromDocument(string blockName, vdDocument source, bool replaceExisting)
        {
            var existing = FindName(blockName);
            if (existing != null)
            {
                if (!replaceExisting)
                    return existing;
                Remove(existing);
            }
            var block = new vdBlock(Document, blockName);
            if (source != null)
                block.Entities.AddRange(source.Model.Entities);
            return Add(block);
        }
    }

    public class vdLayouts : vdNamedCollection<vdLayout>
    {
        public vdLayouts() : base(layout => layout.Name)
        {
        }
    }

    /// <summary>A set of entities picked for a command.</summary>
    public class vdSelection : vdEntities
    {
        public vdSelection()
        {
        }

        public vdSelection(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public vdDocument Document { get; private set; }

        public void SetUnRegisterDocument(vdDocument document) => Document = document;
    }

    public class vdSelections : List<vdSelection>
    {
        public vdSelection Last => Count > 0 ? this[Count - 1] : null;
    }
}
