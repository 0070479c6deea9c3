/*
 * Checks that the embedded resources file of MasterDataComponents holds exactly the names the
 * designer class Resource exposes as public static properties. ResourceManager and Culture are
 * left out because they are not resources.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources.Extensions;
using MasterDataComponents.Properties;
using Xunit;

namespace MasterDataComponents.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void EmbeddedResource_HoldsEveryImageThatResourceDesignerReads()
        {
            var designerImageNames = typeof(Resource).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(property => property.Name)
                .Except(new[] { nameof(Resource.ResourceManager), nameof(Resource.Culture) })
                .OrderBy(name => name).ToList();

            using (var stream = typeof(Resource).Assembly.GetManifestResourceStream("MasterDataComponents.Properties.Resource.resources"))
            using (var reader = new DeserializingResourceReader(stream))
            {
                // Keys only: a Bitmap value cannot load without System.Drawing.
                var resourceNames = new List<string>();
                // The enumerator is walked by hand and only Key is read, so no value is
                // deserialized.
                var entries = reader.GetEnumerator();
                while (entries.MoveNext())
                {
                    resourceNames.Add((string)entries.Key);
                }
                resourceNames.Sort();

                // The count of ten stops the comparison from passing if both lists are empty.
                Assert.Equal(10, designerImageNames.Count);
                Assert.Equal(designerImageNames, resourceNames);
            }
        }
    }
}
