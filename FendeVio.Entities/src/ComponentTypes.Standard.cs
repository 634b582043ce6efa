namespace FendeVio.Entities
{
    public partial class ComponentTypes
    {
        /// <summary>
        /// The ids of the component types the generated misc parts are figured from (see the
        /// table in IntiailizeComponentTypesList). The first five name kinds that no longer have a
        /// type and take no part in the misc parts; they sit on ids the table leaves unused.
        /// </summary>
        public enum Standard
        {
            OFF_THE_SHELF_COMPONENT = 46,
            OFF_THE_SHELF_START_CONNECTOR = 47,
            CUSTOM_ASSEMBLY_COMPONENT = 51,
            MULLION_WALL_COMPONENT = 52,
            ALUMINUM_END_COMPONENT = 53,

            HEAD_COMPONENT = 15,
            SILL_COMPONENT = 16,
            HORIZONTAL_COMPONENT = 17,
            VERT_COMPONENT = 18,
            WJAMB_COMPONENT_LEFT = 19,
            WJAMB_COMPONENT_RIGHT = 20,
            SILL_COVER_COMPONENT = 21,
            DOOR_JAMB_COMPONENT_LEFT = 22,
            DOOR_JAMB_COMPONENT_RIGHT = 23,
            GLAZING_BEAD_COMPONENT = 24,
            PANEL_PERIMETERS = 25,
            REGULATION_COMPONENT = 26,
            PANELS_HEADLONG = 27,
            PANELS_SILLLONG = 28,
            PANELS_HORLONG = 29,
            PANELS_VERTLONG = 30,
            PANELS_WJAMBLONG_LEFT = 31,
            PANELS_WJAMBLONG_RIGHT = 32,
            PANELS_SUBHEADLONG = 33,
            PANELS_SUBSILLLONG = 34,
            GLAZING_PANELS = 35,
            ABOVE_HEAD_BITE_PANELS = 36,
            BELOW_SILL_BITE_PANELS = 37,
            CLIPS = 40,
            CLIPS2 = 41,
            ENTRANCE_DOORS = 42,
            MISC_RIGHT_JAMB_COMPONENT = 45,
            MISC_LEFT_JAMB_COMPONENT = 108,
            PANELS_HORLONG2 = 113,
            PANELS_HORLONG3 = 114
        }
    }
}
