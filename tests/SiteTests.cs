/*
 * Drives the served login and greeting pages over HTTP. The static constructor stores a hash of a
 * known password for a test user in Firebird. SignIn loads the login page, copies its hidden
 * ASP.NET fields into a form and posts the credentials. AuthCookie picks the forms-authentication
 * cookie out of the response, and the tests check refusals, the redirect and the greeting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

// Through the site that start.sh serves, with a user the tests add.
public class SiteTests
{
    private const string Site = "http://127.0.0.1:8080/";
    /// <summary>
    /// Redirects and cookies are off, so the tests see each 302, its Location and its Set-Cookie
    /// headers themselves, and a request carries only a cookie added by hand.
    /// </summary>
    private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
    /// <summary>
    /// The bytes come from a new Guid, so the stored value changes on every run while the password
    /// stays "секрет".
    /// </summary>
    private static readonly string stored = Login.TWebForm1.HashPassword("секрет", Guid.NewGuid().ToByteArray());

    static SiteTests()
    {
        using (FbConnection connection = new FbConnection(@"DataSource=localhost;Database=C:\BiblData\IB_BIBL.gdb;User=SYSDBA;Password=YOUR_DB_PASSWORD"))
        {
            connection.Open();
            // Firebird's update or insert matching user_name replaces the test user's row when it
            // exists, so reruns do not fail on a duplicate name.
            FbCommand command = new FbCommand("update or insert into users (user_name, passwrd) values (@name, @password) matching (user_name)", connection);
            command.Parameters.Add("@name", "Тестер");
            command.Parameters.Add("@password", stored);
            command.ExecuteNonQuery();
        }
    }

    private static async Task<HttpResponseMessage> SignIn(string name, string password)
    {
        string page = await client.GetStringAsync(Site + "Login.aspx");
        Dictionary<string, string> form = new Dictionary<string, string> { { "tbUsername", name }, { "tbPassword", password }, { "Button1", "Войти" } };
        // Each field whose name starts with __, such as __VIEWSTATE, is copied with its value so
        // the post returns what the page sent. The pattern matches only when name, id and value
        // appear in that order.
        foreach (Match hidden in Regex.Matches(page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
        {
            form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
        }
        return await client.PostAsync(Site + "Login.aspx?ReturnUrl=%2fDefault.aspx", new FormUrlEncodedContent(form));
    }

    private static string AuthCookie(HttpResponseMessage response)
    {
        IEnumerable<string> cookies;
        // Keeps the name=value part before the first ';' of each Set-Cookie header and returns the
        // first one that is .ASPXAUTH. It gives null when there is no such header or no such
        // cookie.
        return response.Headers.TryGetValues("Set-Cookie", out cookies) ? cookies.Select(cookie => cookie.Split(';')[0]).FirstOrDefault(cookie => cookie.StartsWith(".ASPXAUTH=")) : null;
    }

    [Fact]
    public async Task SignInSetsTheCookieForTheRightPasswordOnly()
    {
        // There are three refusals: a wrong password, an unknown user, and the stored hash offered
        // as the password. Each one answers 200 and shows the form again without setting a cookie.
        foreach (HttpResponseMessage refused in new[] { await SignIn("Тестер", "неверно"), await SignIn("Никто", "секрет"), await SignIn("Тестер", stored) })
        {
            Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
            Assert.Null(AuthCookie(refused));
            Assert.Contains("tbPassword", await refused.Content.ReadAsStringAsync());
        }
        HttpResponseMessage signedIn = await SignIn("Тестер", "секрет");
        // Only the right password gives a 302 back to the ReturnUrl, /Default.aspx.
        Assert.Equal(HttpStatusCode.Found, signedIn.StatusCode);
        Assert.Equal("/Default.aspx", signedIn.Headers.Location.OriginalString);
        Assert.NotNull(AuthCookie(signedIn));
    }

    [Fact]
    public async Task GreetingIsForTheSignedInUserOnly()
    {
        HttpResponseMessage anonymous = await client.GetAsync(Site + "Default.aspx");
        // Without a cookie, Default.aspx redirects to the login page. StartsWith allows for a
        // query string after it.
        Assert.Equal(HttpStatusCode.Found, anonymous.StatusCode);
        Assert.StartsWith("/Login.aspx", anonymous.Headers.Location.OriginalString);
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Site + "Default.aspx");
        // The client keeps no cookies, so the cookie from a fresh sign-in is sent by hand.
        request.Headers.Add("Cookie", AuthCookie(await SignIn("Тестер", "секрет")));
        HttpResponseMessage greeting = await client.SendAsync(request);
        Assert.Equal("utf-8", greeting.Content.Headers.ContentType.CharSet);
        Assert.Equal("<h1>Привет, Тестер!</h1>", await greeting.Content.ReadAsStringAsync());
    }
}
