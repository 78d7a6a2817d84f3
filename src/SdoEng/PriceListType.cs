namespace SdoEng
{
    using System.Runtime.InteropServices;
    
    /// <Title>SdoEng.PriceListType</Title>
    [TypeIdentifier("A22DF2F5-C3C8-4039-8A30-45DC04A75C74", "SdoEng.PriceListType")]
    public enum PriceListType
    {
        
        /// <summary>plFixed</summary>
        plFixed = 0,
        
        /// <summary>plStandard</summary>
        plStandard = 1,
        
        /// <summary>plDecreasePercent</summary>
        plDecreasePercent = 2,
        
        /// <summary>plDecreaseValue</summary>
        plDecreaseValue = 3,
        
        /// <summary>plMarkupCost</summary>
        plMarkupCost = 4,
        
        /// <summary>plMarkupValue</summary>
        plMarkupValue = 5,
        
        /// <summary>plMarkupSales</summary>
        plMarkupSales = 6,
    }
}
