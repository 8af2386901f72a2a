// Stand-in for Stan's Assets Android Native billing (AndroidInAppPurchaseManager): the store never loads and nothing is ever bought.
public class GoogleProductTemplate
{
    public string SKU = "";
    public string LocalizedPrice = "N/A";
}

public class AndroidInventory
{
    public GoogleProductTemplate GetProductDetails(string SKU) { return new GoogleProductTemplate { SKU = SKU }; }
    public bool IsProductPurchased(string SKU) { return false; }
}

public class AndroidInAppPurchaseManager
{
    static readonly AndroidInAppPurchaseManager client = new AndroidInAppPurchaseManager();
    public static AndroidInAppPurchaseManager Client { get { return client; } }

    public bool IsInventoryLoaded { get { return false; } }
    public AndroidInventory Inventory { get; } = new AndroidInventory();
}
