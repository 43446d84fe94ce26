using GARVAREN.Common.Logging;
using Xunit;

namespace ClearDirtyRevFlag.Tests
{
    /// <summary>
    /// The log mediator's routing, as SharedCode.Initialize registers the tool's logger.
    /// </summary>
    public class LoggingTests
    {
        [Fact]
        public void Mediator_CallWithoutAClassName_GoesToTheCallingAssemblysLogger()
        {
            LoggingMediator mediator = new LoggingMediator();
            mediator.RegisterLogger(new GARVAREN_Logger_NLOG("ClearDirtyRevFlag"));
            mediator.RegisterLogger(new GARVAREN_Logger_NLOG("Other"));

            // This assembly, ClearDirtyRevFlag.Tests, is looked up by its first name part.
            Assert.Equal("ClearDirtyRevFlag", mediator.AsmName);
        }
    }
}
