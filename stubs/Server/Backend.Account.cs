// The stand-in back-end's sign-in service, account and billing, and its plain requests: stocks, market
// data purchase, forum sign-in, update information, analytics events and images.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public partial class Backend
    {
        // The one local user of the sign-in stand-in.
        private const string LocalUnionId = "local";
        private const string LocalName = "本机用户";
        // Price in qcoin of one market-data purchase.
        private const int DataPrice = 18;
        private static readonly string[] Modes = { "quant.simu", "quant.pro", "quant.senior" };

        /// <summary>
        /// Signs in (the first time: creates) the user of that union id, as the sign-in service does, and
        /// gives the record that the program stores ({user, purchased}). A test calls it to have another user.
        /// </summary>
        public JObject SignIn(string unionid, string nickname)
        {
            lock (users)
                return SignIn(new JObject { ["unionid"] = unionid, ["nickname"] = nickname }, Address);
        }

        /// <summary>Billing's own call, for tests: a user's balance and VIP modes ([{name, expired_at}]).</summary>
        public void SetAccount(int userId, int qcoin, int points, JArray quantModes = null)
        {
            lock (users)
            {
                users[userId].QCoin = qcoin;
                users[userId].Points = points;
                users[userId].QuantModes = quantModes ?? new JArray();
            }
        }

        // Sign-in service stand-in: no phone can scan the code here, so it counts as scanned at once by the
        // one local user; a code that this server never gave stays unscanned.
        private object QRCode(Call call)
        {
            string scene = NextId().ToString();
            scenes.Add(scene);
            return new JObject { ["scene_id"] = scene, ["expire_seconds"] = 300, ["qrcode_url"] = call.Root + "/v1/images/qrcode_" + scene + ".png" };
        }

        private object QRCodeLogin(Call call)
        {
            if (!scenes.Contains(call["scene_id"]))
                return new JObject();
            return new JObject { ["unionid"] = LocalUnionId, ["nickname"] = LocalName, ["sex"] = 1 };
        }

        private object OpenSignIn(Call call)
        {
            return SignIn(call.Body["info"], call.Root);
        }

        private JObject SignIn(JToken info, string root)
        {
            Account user = users.Values.FirstOrDefault(u => u.UnionId == (string)info["unionid"]);
            if (user == null)
            {
                int id = NextId();
                user = new Account
                {
                    Id = id,
                    UnionId = (string)info["unionid"],
                    Name = (string)info["nickname"] ?? "用户" + id,
                    Sex = (int?)info["sex"] == 1 ? "male" : "female",
                    Picture = root + "/v1/images/avatar_" + id + ".png",
                    Token = Guid.NewGuid().ToString("N"),
                };
                users[id] = user;
            }
            return new JObject
            {
                ["user"] = new JObject { ["id"] = user.Id, ["auth_token"] = user.Token, ["name"] = user.Name, ["sex"] = user.Sex, ["picture_path"] = user.Picture },
                ["purchased"] = Purchased(user),
            };
        }

        private object FetchAccount(Call call)
        {
            return Purchased(call.User);
        }

        private static JObject Purchased(Account user)
        {
            return new JObject { ["admin"] = false, ["quant_modes"] = user.QuantModes.DeepClone(), ["qcoin"] = user.QCoin, ["income_qcoin"] = user.IncomeQCoin, ["points"] = user.Points };
        }

        /// <summary>The user's highest mode that has not expired ({name, expired_at}), or null.</summary>
        private static JObject Mode(Account user)
        {
            return user.QuantModes.OfType<JObject>()
                .Where(mode => DateTime.Parse((string)mode["expired_at"], CultureInfo.InvariantCulture) > DateTime.Now)
                .OrderBy(mode => Array.IndexOf(Modes, (string)mode["name"]))
                .FirstOrDefault();
        }

        /// <summary>
        /// Billing stand-in: the buyer pays the price in the currency asked for (QCOIN or POINTS) out of a
        /// balance that only SetAccount fills; a price that the balance doesn't cover, or a currency that the
        /// item has no price in, is refused as unpaid. Coins paid go to the seller's income.
        /// </summary>
        private static void Pay(Account buyer, Account seller, string currency, int qcoin, int points)
        {
            if (qcoin == 0 && points == 0)
                return;
            bool inPoints = currency == "POINTS";
            int price = inPoints ? points : qcoin;
            if (price == 0 || price > (inPoints ? buyer.Points : buyer.QCoin))
                throw new Refusal("余额不足，未能支付");
            if (inPoints)
            {
                buyer.Points -= price;
            }
            else
            {
                buyer.QCoin -= price;
                if (seller != null)
                    seller.IncomeQCoin += price;
            }
        }

        private object Stocks(Call call)
        {
            return new JArray(Text("stocks.txt").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private object PurchaseData(Call call)
        {
            if (!call.User.Data.Contains(call["key"]))
            {
                Pay(call.User, null, "QCOIN", DataPrice, 0);
                call.User.Data.Add(call["key"]);
            }
            return new JObject { ["key"] = call["key"], ["purchased"] = true };
        }

        // The forum's two sign-in cookies of the user, made at the first request.
        private object BbsSignIn(Call call)
        {
            return call.User.Forum = call.User.Forum ?? new JObject
            {
                ["hZvp_2132_auth"] = Guid.NewGuid().ToString("N"),
                ["hZvp_2132_saltkey"] = Guid.NewGuid().ToString("N").Substring(0, 8),
            };
        }

        /// <summary>The update service's own call, for tests: the latest version, which any other running version is to be upgraded to.</summary>
        public void SetLatestVersion(string version)
        {
            lock (users)
                latestVersion = version;
        }

        /// <summary>The analytics events received in this run, one package ({events, common, base_time}) a post.</summary>
        public JObject[] Events
        {
            get
            {
                lock (users)
                    return events.ToArray();
            }
        }

        // Update information: with no latest version set, the running version is the current one.
        private object UpdateServer(Call call)
        {
            return new JObject { ["info_url"] = call.Root + "/v1/datasets", ["package_url"] = call.Root + "/v1/dataset-packages/" };
        }

        private object UpdateMeta(Call call)
        {
            bool upgrade = latestVersion != null && latestVersion != call["current_version"];
            return new JObject
            {
                ["need_upgrade"] = upgrade,
                ["commit_to"] = upgrade ? latestVersion : call["current_version"],
                ["upgrade_package_name"] = upgrade ? call["repo_name"] + "_" + latestVersion + ".7z" : "",
            };
        }

        private object ReceiveEvents(Call call)
        {
            events.Add(call.Body);
            return new JObject();
        }

        private object Image(Call call)
        {
            return BlankImage;
        }
    }
}
