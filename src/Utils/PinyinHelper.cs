using System.Text;

namespace quant.Utils
{
    class PinyinHelper
    {
        // GB2312一级汉字按拼音排序，以下是每个声母的第一个汉字的区位编码（啊、芭、擦……匝）
        private static readonly int[] initialCodes = {
            0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8,
            0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1
        };
        private static readonly string initials = "ABCDEFGHJKLMNOPQRSTWXYZ";
        private const int lastCode = 0xD7F9;    // 一级汉字的最后一个（座）

        // 获取汉字的拼音首字母（大写），英文字母转为大写，其它字符（包括二级汉字）保持不变
        public static string GetPinyinInitials(string text)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 0x80)
                {
                    sb.Append(char.ToUpper(c));
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(c.ToString());
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                if (code < initialCodes[0] || code > lastCode)
                {
                    sb.Append(c);
                    continue;
                }
                int i = initialCodes.Length - 1;
                while (code < initialCodes[i])
                {
                    i--;
                }
                sb.Append(initials[i]);
            }
            return sb.ToString();
        }
    }
}
