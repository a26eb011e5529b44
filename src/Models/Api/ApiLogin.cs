/*
 * Holds a username, password and token name for a login request.
 */
namespace enova365.DalviVio.UI.Models.Api;

public class ApiLogin
{
    public string username { get; set; }

    public string password { get; set; }

    public string token_name { get; set; }

    public ApiLogin()
    {
        // empty
    }
}
