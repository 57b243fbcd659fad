/*
 * Checks the shared helper library one piece at a time: command-line parsing and help output,
 * temporary-directory cleanup, name sanitising, quick encryption, encoding lookup, string and
 * number extensions, search-string escaping, UTF-8 detection, wildcard and date-function parsing,
 * base-to-derived copying and a mouse message filter. Each fact builds its own input and asserts
 * on the returned value. The cleanup test is the only one that changes the static protected-file
 * list, and it empties that list again before it ends.
 */
using System;
using System.IO;
using System.Text;
using Telmevio.Common;
using Telmevio.Common.Security;
using Xunit;

// The parts keep static state (temporary locations, the product name), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telmevio.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CommandLineParserMatchesStringOptionAliasAndSwitch()
        {
            var parser = new CommandLineParser();
            var config = parser.AddStringParameter("-config", "The config file", false);
            config.AddAlias("-c");
            var query = parser.AddStringParameter("-q", "Query", false);
            var keepOpen = parser.AddBoolSwitch("-keepOpen", "Keep open");

            // The first element is the program path and is passed in along with the options.
            // "-unknown" is not registered, but with throwInvalidOptionsException unset the parse
            // still completes and matches the registered options.
            parser.Parse(new[] { "prog.exe", "-c", "a.xml", "-keepOpen", "-unknown" });

            Assert.True(config.isMatched);
            Assert.Equal("a.xml", config.Value);
            Assert.True(keepOpen.isMatched);
            Assert.False(query.isMatched);
            // The matched list holds the alias as it was typed, "-c".
            Assert.Contains("-c", parser.matchedOptions());
        }

        [Fact]
        public void CommandLineParserThrowsOnUnknownOptionOnlyWhenAsked()
        {
            var parser = new CommandLineParser { throwInvalidOptionsException = true };
            parser.AddBoolSwitch("-a", "A");
            // This is the same kind of unregistered option as in the test above, but with the flag
            // set, Parse raises ArgumentException instead of ignoring it.
            Assert.Throws<ArgumentException>(() => parser.Parse(new[] { "prog.exe", "-b" }));
        }

        [Fact]
        public void CommandLineParserHelpPrintsEveryOption()
        {
            var parser = new CommandLineParser();
            parser.AddHelpOption();
            parser.AddStringParameter("-fc", "File Cabinet Guid (optional)", false);
            var output = new StringWriter();
            // Help text goes to Console.Out, so it is captured in a StringWriter. The finally
            // block puts the real writer back even if Parse throws; otherwise later output would
            // keep landing in this writer.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                parser.Parse(new[] { "prog.exe", "/?" });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("/?", parser.matchedOptions());
            Assert.Contains("-fc", output.ToString());
            Assert.Contains("File Cabinet Guid (optional)", output.ToString());
        }

        [Fact]
        public void FileSystemCleanupSparesProtectedFiles()
        {
            var directory = FileSystem.GetUniqueTemporaryDirectory(true);
            var kept = Path.Combine(directory, "kept.txt");
            var removed = Path.Combine(directory, "sub", "removed.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(removed));
            File.WriteAllText(kept, "x");
            File.WriteAllText(removed, "x");
            // A file registered in the static ProtectedTemporaryFiles list is left in place by
            // cleanup, while the unprotected sub folder and its file are removed.
            FileSystem.ProtectedTemporaryFiles.Add(new TelmevioFile { Path = kept });

            FileSystem.CleanupAllTemporaryLocations();

            Assert.True(File.Exists(kept));
            Assert.False(Directory.Exists(Path.GetDirectoryName(removed)));
            // Clearing the list lets the second cleanup delete the rest, including the directory
            // itself.
            FileSystem.ProtectedTemporaryFiles.Clear();
            FileSystem.CleanupAllTemporaryLocations();
            Assert.False(Directory.Exists(directory));
        }

        [Fact]
        public void FileSystemRemovesInvalidCharsFromNamesAndKeepsSeparatorsInPaths()
        {
            // For a single name, both separators, ':' and '?' are dropped, so
            // a/b\2020-01-31T14:05? becomes ab2020-01-31T1405. The path variant keeps '/' and '\'
            // and removes only '<', '|' and '>'.
            Assert.Equal("ab2020-01-31T1405", FileSystem.RemoveInvalidChars("a/b\\2020-01-31T14:05?"));
            Assert.Equal("out/a\\b", FileSystem.RemoveInvalidCharsFromPath("out/a\\b<|>"));
        }

        [Fact]
        public void CryptRoundTrip()
        {
            var encrypted = Crypt.QuickEncrypt("secret");
            Assert.NotEqual("secret", encrypted);
            Assert.Equal("secret", encrypted.Decrypt());
            Assert.Equal(string.Empty, Crypt.QuickDecrypt(string.Empty));
        }

        [Fact]
        public void GetEncodingByNameOrCodePage()
        {
            // An empty name falls back to UTF-8 and a name is looked up directly. A purely numeric
            // string is taken as a code page, so "1200" gives utf-16.
            Assert.Equal(Encoding.UTF8.WebName, Utils.GetEncoding("").WebName);
            Assert.Equal("iso-8859-1", Utils.GetEncoding("iso-8859-1").WebName);
            Assert.Equal("utf-16", Utils.GetEncoding("1200").WebName);
        }

        [Fact]
        public void StringExtensionsConvertAndTrim()
        {
            Assert.Equal("ab", "abcd".Truncate(2));
            Assert.Equal("cd", "abcd".Right(2));
            Assert.Equal(DayOfWeek.Monday, "monday".TryToEnumValue(DayOfWeek.Sunday));
            Assert.Equal(DayOfWeek.Sunday, "nope".TryToEnumValue(DayOfWeek.Sunday));
            // Empty text converts to false. "1,000" yields 0 instead of throwing, because the
            // group separator makes it unparsable.
            Assert.False("".ToBoolean());
            Assert.Equal(0, "1,000".ToInt());
            Assert.Equal(new DateTime(2020, 1, 31), "31.01.2020".ToDateTime(null));
            // TrimEnd removes a single trailing "ab", so "abab" ends as "ab".
            Assert.Equal("ab", "abab".TrimEnd("ab"));
            // The match ignores case and the replacement's own casing is inserted, so the "b" in
            // "a-b-c" becomes "B".
            Assert.Equal("a-B-c", "a-b-c".ReplaceInvariant("B", "B"));
            Assert.Equal("xYx", "xyx".Replace("Y", "Y", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(new[] { "a", "" }, "a,".Split(c => c == ','));
            Assert.Equal("My Value", "MyValue".AddSpaceBeforeUpperCase());
            Assert.Equal("äb", "äb".ToBase64().FromBase64());
            Assert.Throws<ArgumentNullException>(() => "a".ContainsInvariant(null));
        }

        [Fact]
        public void StringHelperEscapesSearchOperators()
        {
            // The AND operator is escaped with a backslash, EMPTY() passes through unchanged, and
            // ">5" is quoted after an equals sign.
            Assert.Equal("a \\AND b", StringHelper.EscapeString("a AND b"));
            Assert.Equal("EMPTY()", StringHelper.EscapeString("EMPTY()"));
            Assert.Equal("=\">5\"", StringHelper.ReplaceSpecialSearchSymbols(">5"));
            Assert.Equal(8, StringHelper.GetRandomString(8).Length);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", StringHelper.Md5("abc"));
        }

        [Fact]
        public void Utf8CheckerTellsValidFromInvalid()
        {
            var checker = new Utf8Checker();
            Assert.True(checker.IsUtf8(new MemoryStream(Encoding.UTF8.GetBytes("Grüße"))));
            // 0xC3 opens a two-byte sequence and needs a continuation byte of the form 10xxxxxx,
            // which 0x28 is not. E0 80 80 is an overlong three-byte form, and the static overload,
            // given the buffer and its length, rejects it too.
            Assert.False(checker.IsUtf8(new MemoryStream(new byte[] { 0x41, 0xC3, 0x28 })));
            Assert.False(Utf8Checker.IsUtf8(new byte[] { 0xE0, 0x80, 0x80 }, 3));
        }

        [Fact]
        public void WildcardMatchesWholeText()
        {
            // Wildcard is used as a Regex. '*' takes any run and '?' takes one character, and the
            // pattern must cover the whole text, so a trailing ".bak" fails.
            Assert.Matches(new Wildcard("*.p?f"), "doc.pdf");
            Assert.DoesNotMatch(new Wildcard("*.p?f"), "doc.pdf.bak");
        }

        [Fact]
        public void UtilsParsesDateFunctionAndPoints()
        {
            // Each $DATE token becomes today's short date in the current culture, shifted by its
            // optional day offset. The '|' between the tokens is kept.
            Assert.Equal(DateTime.Today.AddDays(-3).ToShortDateString() + "|" + DateTime.Today.ToShortDateString(),
                Utils.TryParseDateFunction("$DATE-3|$DATE"));
            // The coordinates are split at ';'. A third part raises ArgumentException and a
            // non-number raises InvalidCastException.
            Assert.Equal(new System.Drawing.PointF(1.5F, 2F), Utils.ParsePointF("1.5;2"));
            Assert.Throws<ArgumentException>(() => Utils.ParsePointF("1;2;3"));
            Assert.Throws<InvalidCastException>(() => Utils.ParsePointF("x;2"));
        }

        public class BaseItem
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        public class DerivedItem : BaseItem
        {
        }

        [Fact]
        public void BaseToDerivedConverterCopiesPropertiesButIgnored()
        {
            // "Count" is on the ignore list, so it stays at its default of 0 while Name is copied.
            // A null source raises ArgumentNullException.
            var derived = BaseToDerivedConverter.ToDerived<BaseItem, DerivedItem>(new BaseItem { Name = "a", Count = 3 }, new[] { "Count" });
            Assert.Equal("a", derived.Name);
            Assert.Equal(0, derived.Count);
            Assert.Throws<ArgumentNullException>(() => BaseToDerivedConverter.ToDerived<BaseItem, DerivedItem>(null));
        }

        [Fact]
        public void ArithmeticalExtensionsPowAndNearBy()
        {
            Assert.Equal(8, 2.Pow(3));
            Assert.Equal(1, 5.Pow(0));
            // The tolerance is a fraction. 100 and 105 differ by 5, which is within 5 percent,
            // while 105.5 differs by 5.5 and is rejected.
            Assert.True(100F.NearBy(105F, 0.05F));
            Assert.False(100F.NearBy(105.5F, 0.05F));
        }

        [Fact]
        public void PropertyGridMessageFilterReportsAMouseUpLeftOfAndAboveTheControl()
        {
            using (var control = new System.Windows.Forms.Control())
            {
                System.Windows.Forms.MouseEventArgs seen = null;
                var filter = new PropertyGridMessageFilter(control, (sender, e) => seen = e);
                // 0x0202 is the Win32 left-button-up message. lParam packs x into its low 16 bits
                // and y into its high 16 bits as signed values, so 0xFFFB gives -5 and 0xFFFA
                // gives -6. Reading control.Handle creates the window the message is addressed to.
                var message = System.Windows.Forms.Message.Create(control.Handle, 0x0202, IntPtr.Zero, new IntPtr(unchecked((int)0xFFFAFFFB)));
                // Returning false lets the message go on to its window after the callback has
                // received it.
                Assert.False(filter.PreFilterMessage(ref message));
                Assert.Equal(new System.Drawing.Point(-5, -6), seen.Location);
            }
        }
    }
}
