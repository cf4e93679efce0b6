/*
 * A string-keyed dictionary of loosely typed values that writes itself to a binary stream and
 * reads itself back. Serialize writes the entry count and then, for each entry, the key, a
 * one-byte ChildType tag and the value. Nested dictionaries and locations write their content in
 * place, so the format recurses. For example, {"a": 5} is written as the count 1, the string "a",
 * tag 3 and the four-byte integer 5.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HERE.Analytics.Model
{
    public class SerializeableDictionary : Dictionary<string, object>, IBinarySerializable
    {
        /// <summary>
        /// Returns the dictionary so calls can be chained; as with Dictionary.Add, a key that is
        /// already present throws.
        /// </summary>
        public SerializeableDictionary Add( string key, object val )
        {
            base.Add( key, val );
            return this;
        }

        public void Serialize( BinaryWriter writer )
        {
            // Deserialize reads exactly this many entries, so each key below must write exactly
            // one tag.
            writer.Write( Count );
            foreach( var key in Keys )
            {
                writer.Write( key );
                object value = this[key];

                if( value == null )
                {
                    // Null is written as a tag with no payload, so it reads back as the key
                    // holding null.
                    writer.Write( (byte) ChildType.Skipped );
                    continue;
                }

                var dict = value as SerializeableDictionary;
                if( dict != null )
                {
                    // Providers gets its own tag so that Deserialize rebuilds the same subclass
                    // rather than a plain dictionary.
                    if( value is Providers )
                    {
                        writer.Write( (byte) ChildType.Providers );
                    }
                    else
                    {
                        writer.Write( (byte) ChildType.Dict );
                    }
                    dict.Serialize( writer );
                    continue;
                }

                var str = value as string;
                if( str != null )
                {
                    writer.Write( (byte) ChildType.String );
                    writer.Write( str );
                    continue;
                }

                if( value is int )
                {
                    writer.Write( (byte) ChildType.Int );
                    writer.Write( (int) value );
                    continue;
                }

                if( value is double )
                {
                    writer.Write( (byte) ChildType.Double );
                    writer.Write( (double) value );
                    continue;
                }

                // A float is widened and tagged as Double, so it reads back as a double.
                if( value is float )
                {
                    writer.Write( (byte) ChildType.Double );
                    var fVal = (float) value;
                    writer.Write( (double) fVal );
                    continue;
                }

                if( value is bool )
                {
                    writer.Write( (byte) ChildType.Bool );
                    writer.Write( (bool) value );
                    continue;
                }

                if( value is DateTime )
                {
                    writer.Write( (byte) ChildType.DateTime );
                    var dtVal = (DateTime) value;
                    // ToBinary packs the ticks and the Kind into one long, and FromBinary restores
                    // both.
                    writer.Write( dtVal.ToBinary() );
                    continue;
                }

                if( value is long )
                {
                    writer.Write( (byte) ChildType.Long );
                    writer.Write( (long) value );
                    continue;
                }

                var loc = value as Location;
                if( loc != null )
                {
                    writer.Write( (byte) ChildType.Location );
                    loc.Serialize( writer );
                    continue;
                }

                // Any type not handled above (e.g. the platform details a batch adds to the context,
                // which the next batch adds anew) is stored like a null.
                writer.Write( (byte) ChildType.Skipped );
            }
        }

        public void Deserialize( BinaryReader reader )
        {
            // Entries are added to whatever this instance already holds; nothing is cleared first.
            var count = reader.ReadInt32();
            for( int i = 0; i < count; i++ )
            {
                var key = reader.ReadString();
                object value = null;

                // The tag is written as a byte but read as a char; tags from 1 to 10 decode to the
                // same value as one byte under UTF-8, the BinaryReader default.
                var typeChar = (ChildType)reader.ReadChar();
                switch (typeChar)
                {
                    case ChildType.Dict: // fallthrough
                    case ChildType.Providers:
                        {
                            // Providers derives from this class; each nested dictionary reads its
                            // own count and entries from the stream.
                            var dict = typeChar == ChildType.Providers ? new Providers() : new SerializeableDictionary();
                            dict.Deserialize( reader );
                            value = dict;
                        }
                        break;

                    case ChildType.String:
                        {
                            value = reader.ReadString();
                        }
                        break;

                    case ChildType.Int:
                        {
                            value = reader.ReadInt32();
                        }
                        break;

                    case ChildType.Double:
                        {
                            value = reader.ReadDouble();
                        }
                        break;

                    case ChildType.Bool:
                        {
                            value = reader.ReadBoolean();
                        }
                        break;

                    case ChildType.DateTime:
                        {
                            long dtVal = reader.ReadInt64();
                            value = DateTime.FromBinary(dtVal);
                        }
                        break;

                    case ChildType.Long:
                        {
                            value = reader.ReadInt64();
                        }
                        break;

                    case ChildType.Location:
                        {
                            Location loc = new Location();
                            loc.Deserialize( reader );
                            value = loc;
                        }
                        break;

                    // A skipped value leaves value as null, so the key is still added, holding
                    // null.
                    case ChildType.Skipped:
                        break;

                    default:
                        // An unknown tag stops the read because the length of the following value
                        // is unknown; entries already read stay in the dictionary.
                        throw new IOException( "unknown data type: " + typeChar );
                }

                // The indexer overwrites rather than throws, so a key read twice keeps its last
                // value.
                this[key] = value;
            }
        }

        /// <summary>
        /// These numbers are the stored format: renumbering or reusing one makes streams written
        /// earlier unreadable.
        /// </summary>
        private enum ChildType
        {
            Dict = 1,
            String = 2,
            Int = 3,
            Double = 4,
            Bool = 5,
            DateTime = 6,
            Skipped = 7,
            Long = 8,
            Location = 9,
            Providers = 10,
        };
    }
}
