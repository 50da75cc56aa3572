/*
 * Checks against the live update feed that neither the regular nor the auto-update channel reports
 * a version newer than the running one, and that the update URL starts with "http".
 */
using SynoVel.Config;
using SynoVel.Util;
using Xunit;

namespace SynoVel.Tests
{
    [Collection("server")]
    public class UpdateHandlerTests
    {
        [Fact]
        public void UpdateCheckReadsTheServersFeedAndFindsNoNewerVersion()
        {
            Assert.False(UpdateHandler.NewestVersionAvailable() > SynoVelConfig.Version);
            Assert.StartsWith("http", UpdateHandler.UpdateUrl());
            Assert.False(UpdateHandlerAuto.NewestAutoUpdateVersionAvailable() > SynoVelConfig.Version);
        }
    }
}
