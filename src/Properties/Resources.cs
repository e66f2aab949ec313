/*
 * Looks up three bitmaps by name in the assembly's VPN_Client.Properties.Resources table through
 * one shared ResourceManager; a missing name gives null, and an entry that is not a bitmap makes
 * the cast throw.
 */
using System.Drawing;
using System.Resources;

namespace VPN_Client.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("VPN_Client.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap check
        {
            get { return (Bitmap)resourceManager.GetObject("check"); }
        }

        internal static Bitmap cross
        {
            get { return (Bitmap)resourceManager.GetObject("cross"); }
        }

        internal static Bitmap paypal
        {
            get { return (Bitmap)resourceManager.GetObject("paypal"); }
        }
    }
}
