using Newtonsoft.Json.Linq;
using quant.Models;

namespace quant.Tests.Models
{
    /// <summary>
    /// The strategy and indicator models take their owner from the signed-in user, so their tests
    /// need one: the one saved on this machine, else a new one. SetUser also refreshes the account,
    /// which goes to the ServerAddress setting. Tests that touch User share the "User" collection,
    /// so that none reads the user's file while another writes it.
    /// </summary>
    static class TestUser
    {
        public static User SignIn()
        {
            return User.GetInstance() ?? User.SetUser(JObject.Parse("{user: {id: 7, auth_token: 'token-7'}}"));
        }
    }
}
