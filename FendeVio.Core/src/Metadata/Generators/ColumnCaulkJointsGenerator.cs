/*
 * Resolves the four perimeter caulk joints, copies them onto panels and verticals, and derives the
 * frame size from them. Each side uses the elevation's own value when set, else the framing
 * system's value, else 0. Storefront framing with any joint above 1 records warning E030 but does
 * not stop processing. Panels and verticals that are part of an entrance get no bottom joint.
 */
using FendeVio.Models;

namespace FendeVio.Core.Metadata.Generators
{
    public class ColumnCaulkJointsGenerator
    {
        private ElevationMetadata _metadata;
        private Elevation _elevation;
        private FramingSystem _framingSystem;

        public ColumnCaulkJointsGenerator(Elevation elevation, FramingSystem framingSystem, ElevationMetadata metadata)
        {
            _elevation = elevation;
            _metadata = metadata;
            _framingSystem = framingSystem;
        }

        internal void DefineColumnCaulkJointsAndSide()
        {
            QuartetValue<double?> caulkJoints = _elevation.CaulkJoints;

            var framingCLeft = 0d;
            var framingCTop = 0d;
            var framingCRight = 0d;
            var framingCBottom = 0d;
            if(_framingSystem != null)
            {
                framingCLeft = _framingSystem.LeftCaulkJoint;
                framingCTop = _framingSystem.TopCaulkJoint;
                framingCRight = _framingSystem.RightCaulkJoint;
                framingCBottom = _framingSystem.BottomCaulkJoint;
            }    
            var bottom = _metadata.CaulkJoints.Bottom = caulkJoints.Bottom ?? framingCBottom;
            var top = _metadata.CaulkJoints.Top = caulkJoints.Top ?? framingCTop;
            var right = _metadata.CaulkJoints.Right = caulkJoints.Right ?? framingCRight;
            var left = _metadata.CaulkJoints.Left = caulkJoints.Left ?? framingCLeft;
            if(_framingSystem != null && _framingSystem.Category == FrameCategory.Storefront)
            {
                if (bottom > 1 || top > 1 || left > 1 || right > 1)
                {
                    _metadata.AddElevationError(_elevation.Id, "E030", ErrorSeverity.Warning);
                }
            }
            _metadata.CaulkJoints.Left = left;
            _metadata.CaulkJoints.Right = right;
            // Entrance members meet the floor without a bottom joint, so theirs is forced to 0,
            // while the top joint applies to every panel and vertical alike.
            foreach (var panel in _metadata.Panels)
            {
                if (panel.IsPartOfEntrance)
                {
                    panel.BottomCaulkJoint = 0;
                }
                else
                {
                    panel.BottomCaulkJoint = bottom;
                }
                panel.TopCaulkJoint = top;
            }
            foreach (var vertical in _metadata.Verticals)
            {
                if (vertical.IsPartOfEntrance)
                {
                    vertical.BottomCaulkJoint = 0;
                }
                else
                {
                    vertical.BottomCaulkJoint = bottom;
                }
                vertical.TopCaulkJoint = top;
            }
            // Frame size is the opening minus the joints on each axis: a height of 120 with bottom
            // 0.5 and top 0.25 gives 119.25. The resolved joints are used here, not the zeros
            // given to entrance members.
            _metadata.FrameHeight = _elevation.OriginalHeight - bottom - top;
            _metadata.FrameWidth = _elevation.OriginalWidth - left - right;
        }
    }
}
