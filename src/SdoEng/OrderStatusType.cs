using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace SdoEng
{
    /// <Title>SdoEng.OrderStatusType</Title>
    [TypeIdentifier("A22DF2F5-C3C8-4039-8A30-45DC04A75C74", "SdoEng.OrderStatusType")]
    public enum OrderStatusType
    {
        
        /// <summary>sdoZeroAlloc</summary>
        sdoZeroAlloc = 0,
        
        /// <summary>sdoPartAlloc</summary>
        sdoPartAlloc = 1,
        
        /// <summary>sdoFullAlloc</summary>
        sdoFullAlloc = 2,
        
        /// <summary>sdoCancelled</summary>
        sdoCancelled = 3,
        
        /// <summary>sdoPartZeroAlloc</summary>
        sdoPartZeroAlloc = 4,
        
        /// <summary>sdoPartPartAlloc</summary>
        sdoPartPartAlloc = 5,
        
        /// <summary>sdoPartFullAlloc</summary>
        sdoPartFullAlloc = 6,
        
        /// <summary>sdoPartCancelled</summary>
        sdoPartCancelled = 7,

        /// <summary>sdoComplete</summary>
        sdoComplete = 8,

        /// <summary>sdoHeldPart</summary>
        sdoHeldPart = 9,

        /// <summary>sdoHeld</summary>
        sdoHeld = 10,
        
        /// <summary>sdoUnAllocte</summary>
        sdoUnAllocte = 11,
    }
}
