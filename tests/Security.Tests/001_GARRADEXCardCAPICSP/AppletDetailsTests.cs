/*
 * Checks that setting AppletType on an AppletDetails makes the getter return that same instance
 * and makes AppletID report the new type's number, 2.
 */
using GARRADEX.CardCAPICSP;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    public class AppletDetailsTests
    {
        [Fact]
        public void AppletTypeSetIsTheOneRead()
        {
            var details = new AppletDetails(new AppletType(1), "applet");
            var type = new AppletType(2);

            details.AppletType = type;

            Assert.Same(type, details.AppletType);
            Assert.Equal(2, details.AppletID);
        }
    }
}
