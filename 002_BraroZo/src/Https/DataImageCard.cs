/*
 * Holds one image card's url string as a plain settable property.
 */
namespace BraroZo.Https {
  public class DataImageCard {
    public string url { get; set; }
  }
}
