/*
 * Translates user-interface text written in Chinese into English or Japanese according to one
 * shared language setting. Callers pass the Chinese text itself as the lookup key. The
 * single-argument T looks in the English or Japanese table, with Japanese falling back to English.
 * If no entry matches, it strips Han ideographs and returns what remains. A second T overload
 * skips the tables and picks one of three caller-supplied strings, and both overloads read Current
 * on every call, so changing it affects all later lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShipSortNexus
{
    internal static class NexusLoc
    {
        /// <summary>
        /// Read on every call to either T overload; Chinese, the default, makes the single-argument
        /// T return its input untouched.
        /// </summary>
        public static UiLanguage Current = UiLanguage.Chinese;
        /// <summary>
        /// Keys are the exact Chinese UI strings, and the ordinal comparer matches only character
        /// for character, so full-width and ASCII punctuation such as the question mark must agree
        /// with the caller's text.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "总览", "Overview" }, { "布局", "Layout" }, { "灵魂", "Soul" }, { "物资", "Items" }, { "设置", "Settings" },
            { "灵魂模式", "Soul Mode" }, { "应用布局", "Apply Layout" }, { "清空全部", "Clear All" }, { "确认清空?", "Confirm?" },
            { "捕获手持 → 脚下", "Held → Feet" }, { "手持物品 → 脚下", "Held → Feet" }, { "捕获脚下锚点", "Capture Feet Anchor" },
            { "应用全部锚点", "Apply All Anchors" }, { "进入灵魂模式", "Enter Soul" }, { "返回身体", "Return" },
            { "定位", "Locate" }, { "脚下", "Feet" }, { "吸取", "Suction" }, { "清除", "Clear" }, { "首件", "Leader" }, { "删除", "Delete" },
            { "重新载入锚点", "Reload Anchors" }, { "保存锚点", "Save Anchors" }, { "恢复默认速度", "Reset Speed" },
            { "分类吸取", "Bulk Suction" }, { "捕获时同类跟随", "Follow Same Type" }, { "工具", "Tools" }, { "单手废料", "1H Scrap" }, { "双手废料", "2H Scrap" },
            { "没有单独锚点", "No Anchors" }, { "空手", "Empty" }, { "左键选中", "LMB Select" }, { "左键设置坐标 · 右键取消选择", "LMB Set Point · RMB Cancel" },
            { "左键 选中 / 再次点击设坐标", "LMB Select / Click Again to Set" }, { "显示物品标记", "Show Item Markers" }, { "移动速度", "Move Speed" },
            { "鼠标灵敏度", "Mouse Sensitivity" }, { "偏移", "Jitter" }, { "偏移度", "Spread" }, { "旋转", "Rotation" }, { "逐个放置", "Sequential" }, { "间隔", "Delay" },
            { "原版全部", "Original All" }, { "放置", "Placement" }, { "界面语言", "Language" }, { "快捷键", "Hotkeys" }, { "持久化", "Persistence" },
            { "锚点缓存", "Anchor Buffer" }, { "锚点", "Anchors" }, { "手持", "Held" }, { "关于", "About" }, { "快速流程", "Quick Protocol" }, { "链路参数", "Link Parameters" },
            { "飞行", "Flight" }, { "外太空轨迹", "Orbit" }, { "飞船范围", "Ship Range" }, { "无限制", "Unlimited" }, { "地表模式：仅飞船范围", "Surface mode: ship range only" }, { "外太空作业窗口已开启", "Orbit operations enabled" },
            { "只整理飞船内物品；设施内物品不会被吸取或移动。", "Only ship items are affected. Facility items are ignored." },
            { "当前不在飞船范围内，无法应用布局。", "Outside ship range: layout cannot be applied." }, { "集中点必须位于飞船范围内。", "The group point must be inside the ship." },
            { "目标点不在飞船范围内。", "The target point is outside the ship." }, { "准星中间不是船内可抓取物品。", "The crosshair is not on a ship item." },
            { "目标超出地表灵魂范围（30m）。", "Target is outside the 30m surface soul range." }, { "坐标点超出地表灵魂范围（30m）。", "Point is outside the 30m surface soul range." }
        };
        /// <summary>
        /// Consulted only when Current is Japanese; a string missing here is looked up in the
        /// English table next.
        /// </summary>
        private static readonly Dictionary<string, string> Ja = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "总览", "概要" }, { "布局", "レイアウト" }, { "灵魂", "ソウル" }, { "物资", "物資" }, { "设置", "設定" }, { "灵魂模式", "ソウルモード" }, { "应用布局", "レイアウト適用" },
            { "清空全部", "すべて消去" }, { "确认清空?", "消去確認?" }, { "捕获手持 → 脚下", "所持品→足元" }, { "手持物品 → 脚下", "所持品→足元" },
            { "捕获脚下锚点", "足元アンカー取得" }, { "应用全部锚点", "全アンカー適用" }, { "进入灵魂模式", "ソウル開始" }, { "返回身体", "身体に戻る" },
            { "定位", "位置" }, { "脚下", "足元" }, { "吸取", "吸着" }, { "清除", "解除" }, { "首件", "先頭" }, { "删除", "削除" }, { "重新载入锚点", "アンカー再読込" }, { "保存锚点", "アンカー保存" }, { "恢复默认速度", "速度を初期化" }, { "分类吸取", "分類吸着" }, { "捕获时同类跟随", "同種を追従" }, { "工具", "ツール" }, { "单手废料", "片手スクラップ" }, { "双手废料", "両手スクラップ" }, { "没有单独锚点", "アンカーなし" }, { "空手", "素手" }, { "左键选中", "左クリック選択" }, { "左键设置坐标 · 右键取消选择", "左クリック設定 · 右クリック解除" }, { "左键 选中 / 再次点击设坐标", "左クリック 選択 / 再クリックで設定" }, { "显示物品标记", "物品マーカー表示" }, { "移动速度", "移動速度" }, { "鼠标灵敏度", "マウス感度" }, { "偏移", "ジッター" }, { "偏移度", "広がり" }, { "旋转", "回転" }, { "逐个放置", "順番に配置" }, { "间隔", "間隔" }, { "原版全部", "従来の一括" }, { "放置", "配置" }, { "界面语言", "言語" }, { "快捷键", "ホットキー" }, { "持久化", "保存" }, { "锚点缓存", "アンカーバッファ" }, { "锚点", "アンカー" }, { "手持", "所持" }, { "关于", "概要" }, { "快速流程", "クイック手順" }, { "链路参数", "リンク設定" }, { "飞行", "飛行" }, { "外太空轨迹", "軌道" }, { "飞船范围", "船内範囲" }, { "无限制", "無制限" }, { "地表模式：仅飞船范围", "地表モード：船内のみ" }, { "外太空作业窗口已开启", "軌道作業ウィンドウ有効" }, { "只整理飞船内物品；设施内物品不会被吸取或移动。", "船内の物品のみ対象。施設内の物品は移動しません。" }, { "当前不在飞船范围内，无法应用布局。", "船の範囲外のためレイアウトを適用できません。" }, { "集中点必须位于飞船范围内。", "集中点は船内に設定してください。" }, { "目标点不在飞船范围内。", "目標地点が船の範囲外です。" }, { "准星中间不是船内可抓取物品。", "照準中央に船内の物品がありません。" }, { "目标超出地表灵魂范围（30m）。", "地表ソウルの30m範囲外です。" }, { "坐标点超出地表灵魂范围（30m）。", "座標が地表ソウルの30m範囲外です。" }
        };

        public static string T(string source)
        {
            // Null and empty input come back unchanged, so StripChinese never receives null.
            if (string.IsNullOrEmpty(source) || Current == UiLanguage.Chinese) return source;
            string translated;
            if (Current == UiLanguage.English && En.TryGetValue(source, out translated)) return translated;
            if (Current == UiLanguage.Japanese)
            {
                if (Ja.TryGetValue(source, out translated)) return translated;
                if (En.TryGetValue(source, out translated)) return translated;
            }
            // Chinese is the source language; without a table entry, fall back to
            // the text with the Han characters removed.
            string cleaned = StripChinese(source);
            // Example: a source of 灵魂 with no table entry strips to an empty string, so the
            // original Chinese text is returned instead.
            if (cleaned.Length >= 2) return cleaned;
            return source;
        }

        /// <summary>
        /// No table is used here; any Current value other than English or Japanese yields the
        /// Chinese string.
        /// </summary>
        public static string T(string chinese, string english, string japanese)
        {
            switch (Current)
            {
                case UiLanguage.English: return english;
                case UiLanguage.Japanese: return japanese;
                default: return chinese;
            }
        }

        private static string StripChinese(string source)
        {
            var sb = new System.Text.StringBuilder(source.Length);
            foreach (char c in source)
            {
                // Only the CJK Unified Ideographs block U+4E00 to U+9FFF is dropped; kana,
                // full-width punctuation, Latin letters and digits are kept.
                if (!(c >= 0x4E00 && c <= 0x9FFF)) sb.Append(c);
            }
            string result = sb.ToString();
            // The full-width slash is spaced like an ASCII one, and the loop below collapses runs
            // of spaces left behind by removed characters into single spaces.
            result = result.Replace("／", " / ");
            while (result.Contains("  ")) result = result.Replace("  ", " ");
            // Separators are trimmed only at the ends, with whitespace trimmed before and after.
            // Example: 速度 / Speed strips to " / Speed", then becomes "/ Speed", then " Speed", and
            // finally "Speed".
            return result.Trim().Trim('/', '·', ':', '：', '(', ')', '（', '）').Trim();
        }
    }
}
