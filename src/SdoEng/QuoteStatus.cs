namespace SdoEng
{
    using System.Runtime.InteropServices;
    
    /// <Title>SdoEng.QuoteStatus</Title>
    [TypeIdentifier("A22DF2F5-C3C8-4039-8A30-45DC04A75C74", "SdoEng.QuoteStatus")]
    public enum QuoteStatus
    {
        
        /// <summary>sdoNotAQuote</summary>
        sdoNotAQuote = 0,
        
        /// <summary>sdoOpen</summary>
        sdoOpen = 1,
        
        /// <summary>sdoWon</summary>
        sdoWon = 2,
        
        /// <summary>sdoLost</summary>
        sdoLost = 3,
        
        /// <summary>sdoInvalid</summary>
        sdoInvalid = 4,
    }
}
