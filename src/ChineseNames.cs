/*
 * Gives the Chinese display name for a game item's English name, looked up by exact match in one
 * fixed table, and falls back to the name it was given.
 */
using System.Collections.Generic;

namespace ShipSortNexus
{
    public static class ChineseNames
    {
        /// <summary>
        /// Ordinal comparison means case and spelling must match the game's names exactly, so
        /// "Rubber Ducky" is found but "rubber ducky" is not.
        /// </summary>
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            { "Walkie-talkie", "对讲机" },
            { "Flashlight", "手电筒" },
            { "Pro-flashlight", "专业手电筒" },
            { "Shovel", "铲子" },
            { "Lockpicker", "开锁器" },
            { "Stun grenade", "眩晕手雷" },
            { "Boombox", "音响" },
            { "TZP-Inhalant", "TZP吸入剂" },
            { "Zap gun", "电击枪" },
            { "Jetpack", "喷气背包" },
            { "Extension ladder", "伸缩梯" },
            { "Radar-booster", "雷达增强器" },
            { "Spray paint", "喷漆" },
            { "Weed killer", "除草剂" },
            { "Key", "钥匙" },
            { "Shotgun", "霰弹枪" },
            { "Ammo", "弹药" },
            { "Kitchen knife", "厨刀" },
            { "Apparatus", "仪器" },
            { "Large axle", "大车轴" },
            { "V-type engine", "V型引擎" },
            { "Plastic fish", "塑料鱼" },
            { "Gold bar", "金条" },
            { "Cash register", "收银机" },
            { "Brass bell", "铜铃" },
            { "Big bolt", "大螺栓" },
            { "Bottles", "瓶子" },
            { "Cookie mold pan", "饼干模具" },
            { "Fancy lamp", "精美台灯" },
            { "Magnifying glass", "放大镜" },
            { "Metal sheet", "金属板" },
            { "Rubber Ducky", "橡皮鸭" },
            { "Toy robot", "玩具机器人" },
            { "Whoopie cushion", "放屁坐垫" },
            { "Airhorn", "汽笛" },
            { "Clown horn", "小丑喇叭" },
            { "Steering wheel", "方向盘" },
            { "Teeth", "假牙" },
            { "Painting", "油画" },
            { "Coffee mug", "咖啡杯" },
            { "Egg beater", "打蛋器" },
            { "Laser pointer", "激光笔" },
            { "Hairdryer", "吹风机" },
            { "Flask", "烧瓶" },
            { "Perfume bottle", "香水瓶" },
            { "Red soda", "红色汽水" },
            { "Remote", "遥控器" },
            { "Tea kettle", "茶壶" },
            { "Gift", "礼物" },
            { "Easter egg", "彩蛋" },
            { "Golden cup", "金杯" },
            { "Old phone", "旧电话" },
            { "Ring", "戒指" },
        };

        /// <summary>
        /// Unknown names, including modded items, are shown in English rather than blank.
        /// </summary>
        public static string Translate(string itemName)
        {
            // Null comes back as null, and a name missing from the table comes back unchanged.
            // Example: "Gold bar" gives its table entry, but "gold bar" is returned as passed.
            return itemName != null && Names.TryGetValue(itemName, out string chinese) ? chinese : itemName;
        }
    }
}
