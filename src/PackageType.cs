/// <summary>
/// The coin store's package types, as IAPPackageData.packageType holds them (the first of the five
/// values per package in the tuning data): 1 is the $99.99 package, 7 the extra-large one that the
/// store offers only to players who have bought before.
/// </summary>
public enum PackageType
{
    Dollars100 = 1,
    Dollars500 = 7
}
