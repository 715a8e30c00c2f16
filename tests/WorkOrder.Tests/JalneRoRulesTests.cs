/*
 * Checks rules of the jalneRo helper library that callers depend on. These cover BindList lookups
 * and range-checked deletion, string helpers that treat blank text as empty and fall back to
 * defaults, and the JSON date converter.
 */
using System;
using jalneRo;
using Newtonsoft.Json;
using Xunit;

namespace WorkOrder.Tests
{
    // Rules of the helper library that the models and view-models rest on.
    public class JalneRoRulesTests
    {
        [Fact]
        public void BindListFindsByPredicateAndDeletesOnlyInRange()
        {
            var list = new BindList<string> { "a", "b", "c" };
            Assert.Equal(1, list.FindIndex(x => x == "b"));
            Assert.Equal(-1, list.FindIndex(x => x == "z"));
            Assert.Null(list.Find(x => x == "z"));
            // With useLinq, FindAll returns null when nothing matches. Without it, FindAll returns
            // an empty list.
            Assert.Null(list.FindAll(x => x == "z", useLinq: true));
            Assert.Empty(list.FindAll(x => x == "z"));
            // Index 3 is past the end of a three-item list, so nothing is removed and the call
            // returns false.
            Assert.False(list.Delete(3));
            Assert.True(list.Delete(0));
            Assert.Equal(new[] { "b", "c" }, list);
        }

        [Fact]
        public void StringParsingTreatsBlankAsEmptyAndFallsBack()
        {
            Assert.True("  ".IsEmpty());
            // Coalesce treats text made only of spaces as empty.
            Assert.Equal("x", " ".Coalesce("x"));
            Assert.True("".EqualTo(null));
            Assert.Equal(7, "7".ParseInt());
            // "abc" cannot be parsed, so ParseInt returns the given fallback of 3.
            Assert.Equal(3, "abc".ParseInt(3));
            Assert.True("TRUE".ParseBoolean());
        }

        [Fact]
        public void DateConverterKeepsADateTheReaderAlreadyParsed()
        {
            // Json.NET has already turned the ISO string into a DateTime before the converter
            // runs. The converter must hand that value through unchanged.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), JsonConvert.DeserializeObject<DateTime?>("\"2026-12-14T10:30:00\"", jalneRo.Utils.Converter));
        }
    }
}
