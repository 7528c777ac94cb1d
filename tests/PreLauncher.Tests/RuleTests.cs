/*
 * Checks two static PreLauncher rules in-process: TextLocalization mapping a language name to the
 * updating text, with English as fallback, and the private QuoteArgument, reached by reflection.
 * Each language case first sets Russian, so a value left over from an earlier case can't pass as
 * the expected text.
 */
using System.Reflection;
using Xunit;

namespace PreLauncher.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("English", "Updating...")]
        [InlineData("Chinese (Simplified)", "更新中...")]
        [InlineData("Korean", "업데이트 중...")]
        [InlineData("German", "Aktualisierung läuft...")]
        [InlineData("Indonesian", "Memperbarui...")]
        // Matching is exact: any other name shows English.
        [InlineData("german", "Updating...")]
        [InlineData("Klingon", "Updating...")]
        [InlineData("", "Updating...")]
        public void Language_MapsToUpdatingText(string language, string expected)
        {
            TextLocalization.CurrentLanguage = "Russian";
            TextLocalization.CurrentLanguage = language;

            Assert.Equal(expected, TextLocalization.TextUpdating);
        }

        [Theory]
        [InlineData("plain", "plain")]
        [InlineData(@"C:\no\space\", @"C:\no\space\")]
        [InlineData("", "\"\"")]
        [InlineData("arg with space", "\"arg with space\"")]
        [InlineData("tab\there", "\"tab\there\"")]
        [InlineData("a\"b", "\"a\\\"b\"")]
        [InlineData(@"a\""b", @"""a\\\""b""")]
        [InlineData(@"C:\My Dir\", @"""C:\My Dir\\""")]
        [InlineData(@"C:\My Dir\\", @"""C:\My Dir\\\\""")]
        public void QuoteArgument_QuotesForWindowsParsing(string arg, string expected)
        {
            var quote = typeof(PreLauncher).GetMethod("QuoteArgument", BindingFlags.NonPublic | BindingFlags.Static);

            // The cases show the rules: only empty text or text containing a space, tab or quote
            // is quoted; a quote gets a backslash; and backslashes before a quote or before the
            // closing quote are doubled.
            Assert.Equal(expected, quote.Invoke(null, new object[] { arg }));
        }
    }
}
