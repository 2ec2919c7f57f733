/*
 * Tests the authentication side. It checks that the hardware id is 32 uppercase hex digits and
 * stays the same between calls, and that the document cache reads an entry back under its own key
 * but refuses it under another random key. It also checks the rules AuthService applies to a saved
 * session when the refresh cannot succeed.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using VelviLin;
using VelviLin.Caching;
using Xunit;

namespace VelviLin.Tests;

public class AuthTests
{
    /// <summary>
    /// Base64url without padding, the encoding used for JWT segments.
    /// </summary>
    private static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void HardwareIdIs32UppercaseHexAndStable()
    {
        string id = HWIDProvider.GetHardwareId();
        Assert.Matches(new Regex("^[0-9A-F]{32}$"), id);
        Assert.Equal(id, HWIDProvider.GetHardwareId());
    }

    [Fact]
    public void CacheReadsBackWithItsKeyAndRefusesAnother()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string hwid = HWIDProvider.GetHardwareId();
        // The key is 32 random bytes in base64url, so the second cache below gets a different key.
        var cache = new XmlDocumentCache(Base64Url(RandomNumberGenerator.GetBytes(32)), hwid, dir);
        cache.SaveDocument("sector1", "doc.cgxml", "ab12", "<x/>");

        // The value saved as ab12 is looked up as AB12, so the match must ignore case.
        Assert.True(cache.TryLoadDocument("sector1", "doc.cgxml", "AB12", out string xml));
        Assert.Equal("<x/>", xml);
        var alta = new XmlDocumentCache(Base64Url(RandomNumberGenerator.GetBytes(32)), hwid, dir);
        Assert.False(alta.TryLoadDocument("sector1", "doc.cgxml", null, out _));
    }

    // Sesiunea e scrisa de test; serverul nu e atins (adresa lui lipseste din tabelul gol), deci
    // reimprospatarea esueaza mereu: ramane doar ce decid regulile locale.
    [Theory]
    [InlineData(0, 48, true, true)]     // salvata azi, expira peste o zi: acceptata fara server
    [InlineData(0, -1, false, false)]   // expirata: nici acceptata, nici offline
    [InlineData(23, 2, false, true)]    // aproape de expirare: cere serverul; offline doar sub 24 h
    [InlineData(25, 2, false, false)]
    public async Task SavedSessionRules(int salvataAcumOre, int expiraPesteOre, bool acceptata, bool offline)
    {
        // AuthService has no public constructor, so it is created by reflection and its private
        // _tokenPath is pointed at a temporary file.
        var auth = (AuthService)Activator.CreateInstance(typeof(AuthService), nonPublic: true)!;
        string cale = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sesiune.json");
        typeof(AuthService).GetField("_tokenPath", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(auth, cale);

        long exp = DateTimeOffset.UtcNow.AddHours(expiraPesteOre).ToUnixTimeSeconds();
        // The token's middle segment is a base64url JSON object holding only the expiry, in Unix
        // seconds.
        string payload = Base64Url(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Dictionary<string, long> { [Resources.ApiStrings.YB()] = exp })));
        File.WriteAllText(cale, JsonSerializer.Serialize(new
        {
            Email = "a@b.ro",
            Token = "e30." + payload + ".semnatura",
            SavedAt = DateTime.UtcNow.AddHours(-salvataAcumOre)
        }));

        // Acceptance is read from InitializeAsync, and CanWorkOffline is checked only after it has
        // run.
        Assert.Equal(acceptata, await auth.InitializeAsync());
        Assert.Equal(offline, auth.CanWorkOffline);
    }
}
