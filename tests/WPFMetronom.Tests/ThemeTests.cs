/*
 * Reads every key in the program assembly's WPF resources and asserts that all seven theme
 * dictionaries are compiled in as BAML.
 */
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using Xunit;

namespace WPFMetronom.Tests
{
    public class ThemeTests
    {
        [Fact]
        public void Program_CarriesAllSevenThemesAsBaml()
        {
            var names = new List<string>();
            using (var stream = typeof(Logger).Assembly.GetManifestResourceStream("WPFMetronom.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                IDictionaryEnumerator entries = reader.GetEnumerator();
                while (entries.MoveNext())
                    names.Add((string)entries.Key);
            }

            // Theme names are lowercased because the test expects the resource keys in lowercase.
            foreach (string theme in new[] { "BureauBlack", "BureauBlue", "ExpressionDark", "ExpressionLight", "ShinyBlue", "ShinyRed", "WhistlerBlue" })
                Assert.Contains("themes/" + theme.ToLowerInvariant() + ".baml", names);
        }
    }
}
