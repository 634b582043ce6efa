/*
 * Holds the fixed inputs for building entrance geometry: the frame, the leaf, the editor mode and
 * two flags, all set in the constructor. Units are imperial and the plan view is left out unless
 * requested.
 */
using FendeVio.Models;

namespace FendeVio.Core.Entrances.Geometry
{
    public class EntranceGeometryInput
    {
        public EntranceGeometryInput(
            DoorFrame doorFrame,
            DoorLeaf doorLeaf,
            EntranceEditorMode mode,
            bool isMetric = false,
            bool includePlanView = false)
        {
            DoorFrame = doorFrame;
            DoorLeaf = doorLeaf;
            Mode = mode;
            IsMetric = isMetric;
            IncludePlanView = includePlanView;
        }

        public DoorFrame DoorFrame { get; }

        public DoorLeaf DoorLeaf { get; }

        public EntranceEditorMode Mode { get; }

        public bool IsMetric { get; }

        public bool IncludePlanView { get; }
    }
}
