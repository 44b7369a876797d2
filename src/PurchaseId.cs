/*
 * Builds store product identifiers for rockets, premium rounds, bikes and customization items by
 * appending dot-separated suffixes to one shared prefix. It also maps customization display keys
 * to their identifiers and back.
 */
using System.Collections.Generic;

public static class PurchaseId
{
  public const string Prefix = "com.drasania.madskillsmotocross2";

  public const string Rockets10 = Prefix + ".rockets.n10";
  public const string Rockets40 = Prefix + ".rockets.n40";
  public const string Rockets400 = Prefix + ".rockets.n400";

  public const string PremiumJam3 = Prefix + ".premium.n3";
  public const string PremiumJam10 = Prefix + ".premium.n10";
  public const string PremiumJam40 = Prefix + ".premium.n40";
	
  public const string ProColors = Prefix + ".custom.procolors";
  public const string BikeNumbers = Prefix + ".custom.bikenumbers";
  public const string ProColorBikeNumbers = Prefix + ".custom.colors_numbers";

  public static readonly string [] Bikes = new string [] {
    Prefix + ".bike.n0",
    Prefix + ".bike.n1",
    Prefix + ".bike.n2",
    Prefix + ".bike.n3",
    Prefix + ".bike.n4",
    Prefix + ".bike.n5",
    Prefix + ".bike.n6"
  };

  /// <summary>
  /// Indexed in parallel with Bikes: entry j is the discounted identifier for bike j, and only
  /// bikes 3 to 6 have one.
  /// </summary>
  public static readonly string [] BikesCut50 = new string [] {
    string.Empty,
    string.Empty,
    string.Empty,
    Prefix + ".bike.n3.cut50",
    Prefix + ".bike.n4.cut50",
    Prefix + ".bike.n5.cut50",
    Prefix + ".bike.n6.cut50"
  };

  private static readonly Dictionary<string, string> customizeItems = new Dictionary<string, string>
  {
    {"pro colors", ProColors},
    {"bike numbers", BikeNumbers}
  };

  public static string GetCustomizeItemPurchaseId(string key) {
    // The Dictionary indexer throws KeyNotFoundException for a key that is not in the map.
    return customizeItems[key];
  }

  public static string GetCustomizeItemKey(string purchaseId) {
    // Reverse lookup by linear scan; returns null when no entry matches, including
    // ProColorBikeNumbers, which the map lacks.
    foreach (KeyValuePair<string, string> kvp in customizeItems) {
      if (purchaseId == kvp.Value) {
        return kvp.Key;
      }
    }
    return null;
  }
  
  public static string AddPrefix(string itemId) {
  	// For example, AddPrefix("rockets.n10") gives the same string as Rockets10.
  	return Prefix + "." + itemId;
  }
}
