// Stand-in for the maker's licence client, whose licence server can't be reached from here: it
// finds no local licence and never validates one, so every run stays on the free edition.
public class VelretecLicenceClient
{
    public VelretecLicenceClient(string product, string version, bool isTest)
    {
    }

    public LocalLicence? ReadLocalLicence() => null;

    public Task<bool> ValidateAsync() => Task.FromResult(false);
}

public class LocalLicence
{
    public LicenceResult? licenceResult { get; set; }
}

public class LicenceResult
{
    public string Edition { get; set; } = "free";
}
