/*
 * Builds a customer's license list from command-line keys, writes it to a string with WSSerializer
 * and prints it, then reads that string into a new list and prints what came back. Each class
 * makes a new WSSerializer for its own type on every call, and the list's read also passes
 * typeof(License) as the item type.
 */
using System;
using System.Collections.Generic;

namespace Licenses.WebService.Serializer.Example
{
  public class License : IWSSerializer
  {
    /// <summary>
    /// The first argument is the position number stored with the value; reading matches values to
    /// properties by this number, not by property name.
    /// </summary>
    [WSSerializer(1, WSSerializerType.STRING)]
    public string Key { get; set; }

    [WSSerializer(2, WSSerializerType.INT32)]
    public Int32 Seats { get; set; }

    [WSSerializer(3, WSSerializerType.DATETIME)]
    public DateTime Expires { get; set; }

    public string SerializeToString()
    {
      return new WSSerializer<License>().SerializeToString(this);
    }

    public void DeserializeFromString(string serializedData)
    {
      new WSSerializer<License>().DeserializeFromString(serializedData, this);
    }
  }

  public class LicenseList : List<License>, IWSSerializer
  {
    [WSSerializer(1, WSSerializerType.STRING)]
    public string Customer { get; set; }

    public string SerializeToString()
    {
      return new WSSerializer<LicenseList>().SerializeToString(this);
    }

    public void DeserializeFromString(string serializedData)
    {
      new WSSerializer<LicenseList>().DeserializeFromString(serializedData, this, typeof(License));
    }
  }

  internal class Program
  {
    private static void Main(string[] args)
    {
      LicenseList licenses = new LicenseList { Customer = "Example customer" };
      // Each argument becomes one license; with no arguments only Customer is written.
      foreach (string key in args)
      {
        licenses.Add(new License { Key = key, Seats = 5, Expires = DateTime.Today.AddYears(1) });
      }

      string data = licenses.SerializeToString();
      Console.WriteLine(data);

      // A new, empty list is used, so every item printed below comes from the data string.
      LicenseList readBack = new LicenseList();
      readBack.DeserializeFromString(data);
      Console.WriteLine("Customer: {0}", readBack.Customer);
      foreach (License license in readBack)
      {
        Console.WriteLine("{0}: {1} seats, expires {2:yyyy-MM-dd}", license.Key, license.Seats, license.Expires);
      }
    }
  }
}
