/*
 * Defines three int-backed options, numbered 0, 1 and 2 in declaration order.
 */
namespace MelveVo.Plugin.Shipping.DHL
    {
    public enum PackingType : int
        {
        /// <summary>
        /// Inserting or reordering members renumbers every later value.
        /// </summary>
        PackByDimensions,
        PackByOneItemPerPackage,
        PackByVolume
       }
    }
