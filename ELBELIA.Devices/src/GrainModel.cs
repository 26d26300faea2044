namespace ELBELIA.Devices
{
    using System.ComponentModel.DataAnnotations;
    using Properties;

    /// <summary>
    /// Used to describe the grain life stage or commodity being measured.
    /// </summary>
    public enum GrainModel
    {
        /// <summary>
        /// Model is none
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "None")]
        None = 0,

        /// <summary>
        /// Model is Wheat
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Wheat")]
        Wheat = 1,

        /// <summary>
        /// Model is Corn
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Corn")]
        Corn = 2,

        /// <summary>
        /// Model is Barley
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Barley")]
        Barley = 3,

        /// <summary>
        /// Model is Oats
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Oats")]
        Oats = 4,

        /// <summary>
        /// Model is Canola
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Canola_Rapeseed")]
        Canola = 5,

        /// <summary>
        /// Model is Soybean
        /// </summary>
        [Display(
           ResourceType = typeof(Resource),
           Description = "GrainModelPickList_GetDisplayValue_Soybean")]
        Soybean = 6,

        /// <summary>
        /// Model is Rice
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Rice")]
        Rice = 7,

        /// <summary>
        /// Model is SCiO
        /// </summary>
        [Display(
            ResourceType = typeof(Resource),
            Description = "GrainModelPickList_GetDisplayValue_Scio")]
        Scio = 8,
    }
}
