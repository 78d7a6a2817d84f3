/*
 * Two-valued status with members Updated and NotUpdated, in that order (0, 1).
 */
namespace SOLVOVIO.Model
{
    public enum SdoEditStatus
    {
        Updated,
        NotUpdated
    }
}
