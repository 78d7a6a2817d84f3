/*
 * Checks that an activation key given to the licence leaves the licence as a whole, and each
 * module on it, not activated.
 */
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AnActivationKeyIsRefusedAndEveryModuleStaysNotActivated()
        {
            var licence = new QualatixEncryption();
            licence.SetActivationKey("AAAAAAAA-0001-31/12/2099-55");

            // The overall status, the RB and PO registration flags and the seven module statuses
            // are each checked, so no module can become active from this key on its own.
            Assert.Equal(ActivationStatus.NotActivated, licence.Status);
            Assert.False(licence.RegisteredForRB);
            Assert.False(licence.RegisteredForPO);
            Assert.Equal(ActivatedForPO.NotActivated, licence.POStatus);
            Assert.Equal(ActivatedForDI.NotActivated, licence.DIStatus);
            Assert.Equal(ActivatedForTM.NotActivated, licence.TMStatus);
            Assert.Equal(ActivatedForAT.NotActivated, licence.ATStatus);
            Assert.Equal(ActivatedForIM.NotActivated, licence.IMStatus);
            Assert.Equal(ActivatedForKP.NotActivated, licence.KPStatus);
            Assert.Equal(ActivatedForCR.NotActivated, licence.CRStatus);
        }
    }
}
