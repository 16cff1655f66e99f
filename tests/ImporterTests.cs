using Agilent.SignalStudio.ExportImport;
using Xunit;

public class ImporterTests
{
    [Fact]
    public void GetLicenseInfoGivesThePublicKeyOnly()
    {
        var importer = new WPLImporter2();
        var info = importer.GetLicenseInfo();
        Assert.NotEmpty(info.Modulus);
        Assert.Null(info.D);
        importer.__dtor();
    }
}
