/*
 * Round-trip tests for WSSerializer covering every supported value type, a List-derived collection
 * that also has a tagged property, and data read into a class whose positions differ. Each test
 * type serializes through a new WSSerializer of its own type, and ItemList's read passes
 * typeof(Item) as the item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Licenses.WebService.Serializer.Tests
{
  public class AllTypes : IWSSerializer
  {
    [WSSerializer(1, WSSerializerType.STRING)] public string Text { get; set; }
    [WSSerializer(2, WSSerializerType.BOOL)] public bool Flag { get; set; }
    [WSSerializer(3, WSSerializerType.BYTE)] public byte Small { get; set; }
    [WSSerializer(4, WSSerializerType.INT16)] public Int16 Short { get; set; }
    [WSSerializer(5, WSSerializerType.INT32)] public Int32 Number { get; set; }
    [WSSerializer(6, WSSerializerType.INT64)] public Int64 Long { get; set; }
    [WSSerializer(7, WSSerializerType.DATETIME)] public DateTime When { get; set; }
    /// <summary>
    /// Left null when sending; the first test expects it to read back as an empty string.
    /// </summary>
    [WSSerializer(8, WSSerializerType.STRING)] public string Empty { get; set; }

    public string SerializeToString() { return new WSSerializer<AllTypes>().SerializeToString(this); }
    public void DeserializeFromString(string data) { new WSSerializer<AllTypes>().DeserializeFromString(data, this); }
  }

  public class Item : IWSSerializer
  {
    [WSSerializer(1, WSSerializerType.STRING)] public string Text { get; set; }
    /// <summary>
    /// Has no attribute, so it is never written.
    /// </summary>
    public string Untagged { get; set; }

    public string SerializeToString() { return new WSSerializer<Item>().SerializeToString(this); }
    public void DeserializeFromString(string data) { new WSSerializer<Item>().DeserializeFromString(data, this); }
  }

  public class ItemList : List<Item>, IWSSerializer
  {
    [WSSerializer(1, WSSerializerType.INT32)] public Int32 Batch { get; set; }

    public string SerializeToString() { return new WSSerializer<ItemList>().SerializeToString(this); }
    public void DeserializeFromString(string data) { new WSSerializer<ItemList>().DeserializeFromString(data, this, typeof(Item)); }
  }

  public class WSSerializerTests
  {
    [Fact]
    public void ObjectWithEveryTypeRoundTrips()
    {
      // Each value needs its type's width: 200 is above sbyte's range, -300 is negative, 70000
      // exceeds Int16 and 1L << 40 exceeds Int32.
      var sent = new AllTypes { Text = "key", Flag = true, Small = 200, Short = -300, Number = 70000, Long = 1L << 40, When = new DateTime(2027, 1, 2, 3, 4, 5) };
      // Empty starts as "set" so the assertion shows that reading replaces it.
      var read = new AllTypes { Empty = "set" };

      read.DeserializeFromString(sent.SerializeToString());

      Assert.Equal(("key", true, (byte)200, (Int16)(-300), 70000, 1L << 40, sent.When, ""),
        (read.Text, read.Flag, read.Small, read.Short, read.Number, read.Long, read.When, read.Empty));
    }

    [Fact]
    public void CollectionRoundTripsItsPropertyAndItems()
    {
      var sent = new ItemList { Batch = 3 };
      sent.Add(new Item { Text = "a" });
      sent.Add(new Item { Text = "b" });
      var read = new ItemList();

      read.DeserializeFromString(sent.SerializeToString());

      Assert.Equal(3, read.Batch);
      // Items must come back in the order they were added.
      Assert.Equal(new[] { "a", "b" }, read.Select(item => item.Text));
    }

    [Fact]
    public void UntaggedPropertyIsNotWrittenAndMissingPositionLeavesProperty()
    {
      string data = new Item { Text = "k", Untagged = "not sent" }.SerializeToString();
      // Item's data is read into AllTypes: both use position 1 for a STRING, so Text becomes "k",
      // while position 5 is absent and Number keeps 7.
      var read = new AllTypes { Text = "old", Number = 7 };

      read.DeserializeFromString(data);

      // The decoded bytes hold position 1, the STRING type code, then 1, the character 'k' and a
      // final 0xFF; nothing for Untagged appears.
      Assert.Equal(new byte[] { 1, (byte)WSSerializerType.STRING, 1, (byte)'k', 0xFF }, Convert.FromBase64String(data));
      Assert.Equal(("k", 7), (read.Text, read.Number));
    }
  }
}
