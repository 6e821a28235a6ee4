/*
 * Turns objects into Base64 strings and back, using only the public instance properties that carry
 * WSSerializerAttribute. Each object becomes a block of records, one per marked property, each
 * holding the attribute's position byte, its type byte and the value as BinaryWriter writes it,
 * closed by the 0xFF marker. A list object writes its own block, then an Int32 count, then one
 * block per element. Reading copies one block with readDataBlock, then for each marked property
 * rescans that block with readField for the matching position, so property order need not agree
 * between writer and reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;


namespace Licenses.WebService.Serializer
{
  #region WSSerializer<T>
  
  /// <summary>
  /// Web Service Serializator and Deserializator
  /// </summary>
  public class WSSerializer<T> where T : IWSSerializer
  {
    
    /// <summary>
    /// Written after the last record of every object block; readDataBlock and readField stop at the
    /// first position byte holding this value.
    /// </summary>
    static byte EOL = 0xFF;
    
    /// <summary>
    /// Chooses the layout by runtime type: a T that is also an IList gets the collection layout,
    /// anything else a single block, and either result is Base64-encoded.
    /// </summary>
    public string SerializeToString(T wsSerializerClass)
    {
      if (wsSerializerClass is IList)
      {
        return Convert.ToBase64String(serializeCollection(wsSerializerClass));
      }
      else
      {
        return Convert.ToBase64String(serialize(wsSerializerClass));
      }
    }

    /// <summary>
    /// The list's own marked properties come first, then the element count and each element's
    /// block. BinaryWriter.Write(byte[]) adds no length prefix, so blocks sit end to end and a
    /// reader finds their ends only through the EOL marker. Example: an empty list with no marked
    /// properties gives FF 00 00 00 00.
    /// </summary>
    private static byte[] serializeCollection(IWSSerializer wsSerializerClass)
    {
      byte[] result = null;

      MemoryStream ms = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(ms);
      try
      {
        writer.Write(serialize(wsSerializerClass));

        IList collection = wsSerializerClass as IList;
        if (collection != null)
        {
          writer.Write(collection.Count);
          // Each element must implement IWSSerializer, or the foreach cast throws. That exception
          // is caught below and a "Serialize error!" exception is thrown.
          foreach (IWSSerializer item in collection)
          {
            writer.Write(serialize(item));
          }
        }

        result = ms.ToArray();
      }
      catch
      {
        throw new Exception("Serialize error!");
      }
      finally
      {
        writer.Close();
        ms.Close();
      }



      return result;
    }

    /// <summary>
    /// Writes one record per marked property in the order GetProperties returns them, then EOL.
    /// Example: an INT32 property at position 3 holding 7 becomes 03 05 07 00 00 00, since INT32 is
    /// 5 in WSSerializerType and BinaryWriter writes little-endian.
    /// </summary>
    private static byte[] serialize(IWSSerializer wsSerializerClass)
    {
      byte[] result = null;

      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      try
      {


        PropertyInfo[] members = wsSerializerClass.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (PropertyInfo property in members)
        {
          object[] atts = property.GetCustomAttributes(true);
          foreach (object att in atts)
          {
            // AttributeUsage leaves AllowMultiple at its default of false, so at most one
            // WSSerializerAttribute is found per property.
            if (att is WSSerializerAttribute)
            {
              writeField(ref bw, att as WSSerializerAttribute, property.GetValue(wsSerializerClass, null));
            }
          }
        }

        bw.Write(EOL);

        result = ms.ToArray();
      }
      catch
      {
        throw new Exception("Serialize error!");
      }
      finally
      {
        bw.Close();
        ms.Close();
      }

      return result;
    }

    /// <summary>
    /// The value is cast to the type the attribute names, so the property's runtime type must match
    /// it exactly, for example Int16 for INT16; a boxed int under INT16 makes the cast throw, which
    /// serialize turns into its error. Null becomes the type's default, so a null string reads back
    /// as an empty string.
    /// </summary>
    private static void writeField(ref BinaryWriter bw, WSSerializerAttribute att, object value)
    {

      bw.Write(att.Position);
      bw.Write((byte)att.WSSerializerType);
      switch (att.WSSerializerType)
      {
        case WSSerializerType.STRING:
          if (value != null)
            bw.Write((string)value);
          else
            bw.Write(string.Empty);
          break;
        case WSSerializerType.BOOL:
          if (value != null)
            bw.Write((bool)value);
          else
            bw.Write(false);
          break;
        case WSSerializerType.BYTE:
          if (value != null)
            bw.Write((byte)value);
          else
            bw.Write((byte)0);
          break;
        case WSSerializerType.INT16:
          if (value != null)
            bw.Write((Int16)value);
          else
            bw.Write((Int16)0);
          break;
        case WSSerializerType.INT32:
          if (value != null)
            bw.Write((Int32)value);
          else
            bw.Write(0);
          break;
        case WSSerializerType.INT64:
          if (value != null)
            bw.Write((Int64)value);
          else
            bw.Write((Int64)0);
          break;
        case WSSerializerType.DATETIME:
          if (value != null)
          {
            // Only Ticks are stored, so Kind is dropped and readField rebuilds the value as
            // Unspecified.
            bw.Write(((DateTime)value).Ticks);
          }
          else
            bw.Write(DateTime.MinValue.Ticks);
          break;
        // An unrecognised type writes the two header bytes and no value.
        default:
          break;
      }
    }

    /// <summary>
    /// Use this overload when T is a list: collectionInnerItemType names the element type, and
    /// Activator.CreateInstance needs it to have a public parameterless constructor.
    /// </summary>
    public void DeserializeFromString(string serializedData, T wsSerializerClass, Type collectionInnerItemType)
    {
      deserializeFromString(serializedData, wsSerializerClass, collectionInnerItemType);
    }


    /// <summary>
    /// Reads only the first block into the object; for a list, the count and element blocks that
    /// follow are left unread.
    /// </summary>
    public void DeserializeFromString(string serializedData, T wsSerializerClass)
    {
      using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serializedData)))
      {
        using (BinaryReader br = new BinaryReader(ms))
        {
          deserialize(br, wsSerializerClass);
        }
      }
    }

    private static void deserializeFromString(string serializedData, T wsSerializerClass, Type collectionInnerItemType)
    {
      using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serializedData)))
      {
        using (BinaryReader br = new BinaryReader(ms))
        {
          deserialize(br, wsSerializerClass);
          
          // se o objeto for uma coleção
          if (wsSerializerClass is IList)
          {
            IList collection = wsSerializerClass as IList;

            // The count sits right after the list's own block, matching the order
            // serializeCollection writes.
            Int32 count = br.ReadInt32();

          
            for (Int32 idx = 0; idx < count; idx++)
            {
              // Only created items that implement IWSSerializer are read and added to the list.
              object item = Activator.CreateInstance(collectionInnerItemType);
              if (item is IWSSerializer)
              {
                deserialize(br, item);
                collection.Add(item);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// A marked property whose position is absent from the block keeps its current value, because
    /// readField returns false and SetValue is skipped. SetValue runs outside any catch here, so a
    /// value whose type does not fit the property throws its own exception.
    /// </summary>
    private static void deserialize(BinaryReader br, object wsSerializerClass)
    {
      byte[] bytes = readDataBlock(br);

      PropertyInfo[] members = wsSerializerClass.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
      foreach (PropertyInfo property in members)
      {
        object[] atts = property.GetCustomAttributes(true);
        foreach (object att in atts)
        {
          if (att is WSSerializerAttribute)
          {
            WSSerializerAttribute a = att as WSSerializerAttribute;

            object value;
            if (readField(bytes, a.Position, out value))
            {
              property.SetValue(wsSerializerClass, value, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies one object's bytes, up to and including EOL, so each field lookup can rescan them
    /// from the start. It advances br past exactly one object. On a read failure it throws a
    /// "Serialize error!" exception.
    /// </summary>
    private static byte[] readDataBlock(BinaryReader br)
    {
      byte[] bytes = new byte[0];
      using (MemoryStream ms = new MemoryStream())
      {
        using (BinaryWriter bw = new BinaryWriter(ms))
        {
          try
          {
            while (true)
            {
              // Records carry no length, so each value is read with its type's own Read call to
              // find where the next record starts, and is copied back unchanged.
              byte fieldPosition = br.ReadByte();
              bw.Write(fieldPosition);

              if (fieldPosition == EOL)
                break;

              WSSerializerType fieldType = (WSSerializerType)br.ReadByte();
              bw.Write((byte)fieldType);

              switch (fieldType)
              {
                case WSSerializerType.STRING:
                  bw.Write(br.ReadString());
                  break;
                case WSSerializerType.BOOL:
                  bw.Write(br.ReadBoolean());
                  break;
                case WSSerializerType.BYTE:
                  bw.Write(br.ReadByte());
                  break;
                case WSSerializerType.INT16:
                  bw.Write(br.ReadInt16());
                  break;
                case WSSerializerType.INT32:
                  bw.Write(br.ReadInt32());
                  break;
                case WSSerializerType.INT64:
                  bw.Write(br.ReadInt64());
                  break;
                case WSSerializerType.DATETIME:
                  bw.Write(br.ReadInt64());
                  break;
                default:
                  break;
              }
            }

            bytes = ms.ToArray();
          }
          catch
          {
            throw new Exception("Serialize error!");
          }
        }
      }

      return bytes;
    }

    /// <summary>
    /// Walks the records from the start until one has the requested position, so with duplicate
    /// positions the first match wins. On true, value holds that record's value; on false it is
    /// left as a plain new object.
    /// </summary>
    private static bool readField(byte[] bytes, byte position, out object value)
    {
      bool success = false;
      value = new object();

      using (MemoryStream ms = new MemoryStream(bytes))
      {
        using (BinaryReader br = new BinaryReader(ms))
        {
          try
          {
            byte fieldPosition;
            do
            {
              fieldPosition = br.ReadByte();

              // The do-while tests fieldPosition only after reading a value, so a field whose
              // position equals EOL is never matched here.
              if (fieldPosition == EOL)   return false;

              WSSerializerType fieldType = (WSSerializerType)br.ReadByte();

              switch (fieldType)
              {
                case WSSerializerType.STRING:
                  value = br.ReadString();
                  break;
                case WSSerializerType.BOOL:
                  value = br.ReadBoolean();
                  break;
                case WSSerializerType.BYTE:
                  value = br.ReadByte();
                  break;
                case WSSerializerType.INT16:
                  value = br.ReadInt16();
                  break;
                case WSSerializerType.INT32:
                  value = br.ReadInt32();
                  break;
                case WSSerializerType.INT64:
                  value = br.ReadInt64();
                  break;
                case WSSerializerType.DATETIME:
                  // Throws if the ticks fall outside the DateTime range. The catch then throws a
                  // "Serialize error!" exception.
                  value = new DateTime(br.ReadInt64());
                  break;
                default:
                  break;
              }


            } while (fieldPosition != position);

            success = true;
          }
          catch
          {
            throw new Exception("Serialize error!");
          }
        }
      }

      return success;
    }
  }
  #endregion

  #region WSSerializerAttribute
  /// <summary>
  /// Marks a property for serialization: the position pairs the writer's record with the reader's,
  /// and the type picks the binary encoding.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class WSSerializerAttribute : Attribute
  {
    byte position;
    WSSerializerType wSSerializerType;

    public WSSerializerAttribute(byte position, WSSerializerType wSSerializerType)
    {
      this.position = position;
      this.wSSerializerType = wSSerializerType;
    }

    public byte Position
    {
      set { position = value; }
      get { return position; }
    }

    public WSSerializerType WSSerializerType
    {
      set { wSSerializerType = value; }
      get { return wSSerializerType; }
    }
  }
  #endregion

  #region WSSerializerType
  /// <summary>
  /// STRING starts at 1, so type bytes run from 1 to 7; these numbers are stored in the data, so
  /// reordering the members changes the format.
  /// </summary>
  public enum WSSerializerType
  {
    STRING = 1
    , BOOL
    , BYTE
    , INT16 
    , INT32 
    , INT64
    , DATETIME
  }

  #endregion

  #region IWSSerializer
  /// <summary>
  /// T must implement this interface; WSSerializer itself never calls these two methods.
  /// </summary>
  public interface IWSSerializer
  {
    string SerializeToString();
    void DeserializeFromString(string serializedData);
  }
  #endregion
}
