/*
 * Wraps an app token as its string form; the constructor does not fill Operator.
 */
using Soneta.Business.App;

namespace enova365.DalviVio.UI.Models.Api
{
    public class ApiAppToken
    {
        public string Token { get; set; }
        public ApiOperator Operator { get; set; }


        public ApiAppToken(AppToken appToken)
        {
            Token = appToken.Token.ToString();
        }
    }
}
