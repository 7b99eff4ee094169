// Stands in for DevDefined.OAuth (OAuth 1.0a consumer library): the token types the callers use.
namespace DevDefined.OAuth.Framework
{
    public interface IToken
    {
        string ConsumerKey { get; set; }
        string Token { get; set; }
        string TokenSecret { get; set; }
    }

    public class TokenBase : IToken
    {
        public string ConsumerKey { get; set; }
        public string Token { get; set; }
        public string TokenSecret { get; set; }
    }
}
