/*
 * Carries a single decimal price as a plain, settable data object.
 */
using Newtonsoft.Json;

namespace BraroZo.Https
{
    public class PriceData
    {
        public decimal price { get; set; }
    }

}
