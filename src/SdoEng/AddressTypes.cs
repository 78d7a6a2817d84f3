namespace SdoEng
{
    using System.Runtime.InteropServices;
    
    /// <Title>SdoEng.AddressTypes</Title>
    [TypeIdentifier("A22DF2F5-C3C8-4039-8A30-45DC04A75C74", "SdoEng.AddressTypes")]
    public enum AddressTypes
    {
        
        /// <summary>sdoDeliveryAddress</summary>
        sdoDeliveryAddress = 0,
        
        /// <summary>sdoContactAddress</summary>
        sdoContactAddress = 1,
        
        /// <summary>sdoRegisteredAddress</summary>
        sdoRegisteredAddress = 2,
    }
}
