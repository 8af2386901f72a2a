// Stand-in for the Android billing plug-in (AndroidInAppPurchaseManager): the store never loads and nothing is ever bought.
public class BillingProduct
{
    public string SKU = "";
    public string LocalizedPrice = "N/A";
}

public class BillingInventory
{
    public BillingProduct GetProductDetails(string SKU) { return new BillingProduct { SKU = SKU }; }
    public bool IsProductPurchased(string SKU) { return false; }
}

public class AndroidInAppPurchaseManager
{
    static readonly AndroidInAppPurchaseManager client = new AndroidInAppPurchaseManager();
    public static AndroidInAppPurchaseManager Client { get { return client; } }

    public bool IsInventoryLoaded { get { return false; } }
    public BillingInventory Inventory { get; } = new BillingInventory();
}
