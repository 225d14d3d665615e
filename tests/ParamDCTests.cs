/*
 * Checks that ParamDC.LoadChannel returns the port written in a file, and that a WrapperDC built
 * on a missing file writes that path to its TextOut.
 */
using System.IO;
using Milavik.Collecteur.Gestion;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    public class ParamDCTests
    {
        [Fact]
        public void LitLePortEtSignaleUnFichierIllisible()
        {
            Assert.Equal(8123, ParamDC.LoadChannel(Parametres.Fichier(8123), null));

            string absent = Path.Combine(Path.GetTempPath(), "absent-ParamDC.txt");
            WrapperDC wrapper = new WrapperDC(absent, new StringWriter(), "127.0.0.1");
            Assert.Contains(absent, wrapper.TextOut.ToString());
        }
    }
}
