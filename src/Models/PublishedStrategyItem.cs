/*
 * Turns one JSON record of a published strategy into a flat object of display fields through the
 * JToken constructor, and ToString prints those fields. Each key is read on its own, and a missing
 * key falls back instead of failing. Text falls back to empty, metrics to NaN, counts to 0 and the
 * flag to false. Dates go through DateTimeHelper, and the VIP level is delegated to User.
 */
using System;
using Newtonsoft.Json.Linq;
using quant.Utils;

namespace quant.Models
{
    class PublishedStrategyItem
    {
        public string Id;
        public string Avatar;
        public string StrategyName;
        public string StrategyType;
        public string UserName;
        public string Description;
        public string Chart;
        public DateTime ExpiredAt;
        public double ReturnsAnnual;
        public double MaxDrawdown;
        public double ReturnsRecent90;
        public double WinRate;
        public int PublishedTime;
        public int Qcoin;
        public int Points;
        public int SubCount;
        public int VipLevel;
        public bool Invisible;
        /// <summary>
        /// Leaves every field at its type default, so strings are null rather than empty and
        /// metrics are 0 rather than NaN.
        /// </summary>
        public PublishedStrategyItem()
        { }

        public PublishedStrategyItem(JToken jo)
        {
            JToken field = jo["strategy_id"];
            // Text fields are taken only from JSON strings; a number, a null or an absent key
            // yields string.Empty, so this constructor never leaves a string field null.
            this.Id = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["headimgurl"];
            this.Avatar = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();

            field = jo["name"];
            this.StrategyName = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["strategy_type"];
            this.StrategyType = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["nickname"];
            this.UserName = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["description"];
            this.Description = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["market_small_curve_url"];
            this.Chart = (field == null || !field.Type.Equals(JTokenType.String)) ? string.Empty : field.ToString();
            
            field = jo["expired_at"];
            // Any token that is present, even a JSON null, goes to the helper as text; only an
            // absent key gives DateTime.MinValue.
            ExpiredAt = field != null ? DateTimeHelper.ConvertISOStringToDateTime(field.ToString()) : DateTime.MinValue;

            // The second key is tried only when the first is absent, not when the first holds
            // null.
            field = jo["returns_annual"];
            if (field == null)
                field = jo["annual_return"];

            // NaN marks a missing or non-numeric value so it stays distinct from a real zero
            // return.
            this.ReturnsAnnual = (field == null || (!field.Type.Equals(JTokenType.Float) && !field.Type.Equals(JTokenType.Integer))) ? double.NaN : (double) field;
            
            field = jo["max_drawdown"];
            if (field != null)
            {
                // A string drops its first five characters and its last one, and the rest is
                // parsed as a percentage. A 10-character string keeps characters 5 to 8, so if
                // they read 12.5 the result is 0.125. The string needs at least six characters and
                // the kept part must parse under the current culture, otherwise the constructor
                // throws.
                if (field.Type.Equals(JTokenType.String))
                    MaxDrawdown = double.Parse(field.ToString().Substring(5, field.ToString().Length - 6)) / 100.0;
                else if (field.Type.Equals(JTokenType.Integer) || field.Type.Equals(JTokenType.Float))
                    MaxDrawdown = (double)field;
                else
                    MaxDrawdown = double.NaN;
            }
            else
                MaxDrawdown = double.NaN;

            field = jo["returns_90d"];
            this.ReturnsRecent90 = (field == null || (!field.Type.Equals(JTokenType.Float) && !field.Type.Equals(JTokenType.Integer))) ? double.NaN : (double) field;
            
            field = jo["win_rate"];
            this.WinRate = (field == null || (!field.Type.Equals(JTokenType.Float) && !field.Type.Equals(JTokenType.Integer))) ? double.NaN : (double) field;
            
            field = jo["qcoin"];
            // Counts accept only JSON integers; a float such as 3.0 or a numeric string yields 0.
            Qcoin = field != null && field.Type.Equals(JTokenType.Integer) ? (int) field : 0;
            
            field = jo["points"];
            Points = field != null && field.Type.Equals(JTokenType.Integer) ? (int) field : 0;
            
            field = jo["sub_count"];
            SubCount = field != null && field.Type.Equals(JTokenType.Integer) ? (int) field : 0;
            
            VipLevel = User.GetVipLevelFromQuantMode(jo["quant_mode"]);

            field = jo["invisible"];
            // Only a JSON boolean true sets the flag; any other value leaves it false.
            this.Invisible = (field == null || !field.Type.Equals(JTokenType.Boolean)) ? false : (bool) field;
            
            field = jo["published_time"];
            PublishedTime = field != null ? DateTimeHelper.ConvertISOStringToUnixTime(field.ToString()) : 0;
        }

        public override string ToString()
        {
            // Builds a tab-aligned, multi-line dump. ExpiredAt and PublishedTime are left out, and
            // NaN metrics print as NaN.
            return "id:\t\t\t\t" + this.Id + "\nstrategy name:\t" + this.StrategyName + "\nstrategy type:\t" + this.StrategyType +
                   "\ndescription:\t" + this.Description + "\nuser name:\t\t" + this.UserName + "\navatar:\t\t\t" + this.Avatar + "\nchart:\t\t\t" + this.Chart +
                   "\nannual return:\t" + this.ReturnsAnnual + "\nmax drawdown:\t" + this.MaxDrawdown + "\nreturns 90:\t\t" + this.ReturnsRecent90 + "\nwin rate:\t\t" + this.WinRate +
                   "\nqcoin:\t\t\t" + this.Qcoin + "\npoints:\t\t\t" + this.Points + "\nsubsciptions:\t" + this.SubCount +
                    "\nvip level:\t\t" + this.VipLevel + "\nis invisible:\t" + this.Invisible.ToString();
        }
    }
}
