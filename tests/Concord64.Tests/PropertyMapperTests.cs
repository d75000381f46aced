/*
 * Checks PropertyMapper's copying between types. A property that matches in both name and type is
 * copied. One that matches only in name is skipped, leaving the target's value as it was. A struct
 * target is filled as well.
 */
using PropertyMapping;
using Xunit;

namespace Concord64.Tests
{
    public class PropertyMapperTests
    {
        public class Source
        {
            public string Name { get; set; }
            public int Qty { get; set; }
            public double Price { get; set; }
        }

        public class Target
        {
            public string Name { get; set; }
            public int Qty { get; set; }
            public string Price { get; set; }
        }

        [Fact]
        public void CopiesPropertiesWithTheSameNameAndType()
        {
            var source = new Source { Name = "TXF", Qty = 3, Price = 17000.5 };

            // Price is a double on Source but a string on Target, so it is not copied and stays
            // null.
            var target = PropertyMapper.From<Target>(source);
            Assert.Equal("TXF", target.Name);
            Assert.Equal(3, target.Qty);
            Assert.Null(target.Price);

            var existing = new Target { Price = "kept" };
            // CopyTo writes into an existing object and leaves the mismatched Price untouched.
            PropertyMapper.CopyTo(source, existing);
            Assert.Equal("TXF", existing.Name);
            Assert.Equal("kept", existing.Price);
        }

        public struct Quote
        {
            public string Name { get; set; }
            public int Qty { get; set; }
        }

        [Fact]
        public void FillsANewStruct()
        {
            // From<T> returns the filled struct by value.
            var quote = PropertyMapper.From<Quote>(new Source { Name = "TXF", Qty = 3 });
            Assert.Equal("TXF", quote.Name);
            Assert.Equal(3, quote.Qty);
        }
    }
}
