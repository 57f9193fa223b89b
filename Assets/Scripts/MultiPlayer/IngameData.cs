/*
 * Fixed-size binary event records used to record and replay a race. Every record is LENGTH bytes:
 * the type code at byte 0, the event time as a float at bytes 1 to 4, and a type-specific payload
 * from byte 5. Each subclass has a constructor for live events, a constructor that decodes bytes,
 * and Serialize, which writes the same layout back. Deserialize picks the subclass from byte 0.
 * Bytes a subclass does not write stay zero because new byte arrays are zero-filled. Streams are
 * plain concatenations of records, read back in LENGTH-byte steps.
 */
using System;

public abstract class IngameData
{

    /// <summary>
    /// Every event type takes exactly this many bytes, whatever its payload; the record stride used
    /// when packing and unpacking event streams depends on it, so changing it breaks existing
    /// recordings.
    /// </summary>
    public const int LENGTH = 11;

    /// <summary>
    /// These codes are written to byte 0 and matched in Deserialize, so each value must stay unique
    /// and unchanged for stored data to decode.
    /// </summary>
    public const byte CRASH = 1;
    public const byte MULTIPLIER = 2;
    public const byte FINISH = 3;
    public const byte NITRO = 4;
    public const byte LIFT = 5;

    public byte DataType = new byte();   // data type
    public float Time = new float();     // time(sec) when event occurred;


    public abstract byte[] Serialize();

    public static IngameData Deserialize(byte[] bytes)
    {
        // Any byte 0 value not listed, including 0 from an all-zero record, falls through and
        // yields null.
        switch (bytes[0])
        {
            case CRASH:
                return new IngameDataCrash(bytes);
            case MULTIPLIER:
                return new IngameDataMultiplierChanged(bytes);
            case NITRO:
                return new IngameDataNitroChanged(bytes);
            case LIFT:
                return new IngameDataLiftChanged(bytes);
            case FINISH:
                return new IngameDataFinished(bytes);
        }

        return null;
    }


}
public class IngameDataCrash : IngameData
{
    public int AIIndex;               // aivehicle index
    public CollisionType CollisionType;   // collision type
    public bool CarCrashed;

    public IngameDataCrash(float time, int aiIndex, CollisionType collisionType, bool carCrashed)
    {
        Time = time;
        CollisionType = collisionType;
        DataType = IngameData.CRASH;
        AIIndex = aiIndex;
        CarCrashed = carCrashed;
    }

    /// <summary>
    /// Crash layout: AIIndex is an int at bytes 5 to 8, CollisionType is one byte at 9, and
    /// CarCrashed is byte 10, where only the value 1 reads as true.
    /// </summary>
    public IngameDataCrash(byte[] bytes)
    {
        DataType = IngameData.CRASH;
        Time = BitConverter.ToSingle(bytes, 1);
        AIIndex = BitConverter.ToInt32(bytes, 5);
        // The collision type travels as a single byte, so only enum values from 0 to 255 survive a
        // serialize and decode round trip.
        CollisionType = (CollisionType)bytes[9];
        CarCrashed = bytes[10] == 1;
    }

    public override byte[] Serialize()
    {
        // Need 11 byte
        // 1byte for DataType = crash & 4byte for time & 4byte for AIIndex & 1byte for collisionType &1byte for carcrashed
        byte[] array = new byte[LENGTH];

        array[0] = DataType; //Crash = 1

        byte[] timeArray = BitConverter.GetBytes(Time); // 4 byte
        Buffer.BlockCopy(timeArray, 0, array, 1, 4);

        byte[] AIIndexArray = BitConverter.GetBytes(AIIndex); // 4 byte
        Buffer.BlockCopy(AIIndexArray, 0, array, 5, 4);

        // The cast to byte keeps only the low 8 bits of the enum value.
        array[9] = (byte)this.CollisionType;

        array[10] = this.CarCrashed ? (byte)1 : (byte)0;

        return array;
    }
}

public class IngameDataMultiplierChanged : IngameData
{
    public int Multiplier;

    public IngameDataMultiplierChanged(float time, int multiplier)
    {
        Time = time;
        Multiplier = multiplier;
        DataType = IngameData.MULTIPLIER;
    }

    public IngameDataMultiplierChanged(byte[] bytes)
    {
        DataType = IngameData.MULTIPLIER;
        Time = BitConverter.ToSingle(bytes, 1);
        // The multiplier is an int at bytes 5 to 8; bytes 9 and 10 are left as zero.
        Multiplier = BitConverter.ToInt32(bytes, 5);
    }

    public override byte[] Serialize()
    {
        // Need 11 byte
        // 1byte for DataType = multiplier & 4byte for time & 4byte for multiplier & 2 byte for nothing
        byte[] array = new byte[LENGTH];

        array[0] = DataType; //Multiplier = 2

        byte[] timeArray = BitConverter.GetBytes(Time); // 4 byte
        Buffer.BlockCopy(timeArray, 0, array, 1, 4);

        byte[] multiplierArray = BitConverter.GetBytes(Multiplier); // 4 byte
        Buffer.BlockCopy(multiplierArray, 0, array, 5, 4);

        return array;
    }
}

public class IngameDataNitroChanged : IngameData
{
    public bool isOn;

    public IngameDataNitroChanged(float time, bool newOn)
    {
        Time = time;
        isOn = newOn;
        DataType = IngameData.NITRO;
    }

    public IngameDataNitroChanged(byte[] bytes)
    {
        DataType = IngameData.NITRO;
        Time = BitConverter.ToSingle(bytes, 1);
        // ToBoolean reads the single byte at 5, and any nonzero value gives true.
        isOn = BitConverter.ToBoolean(bytes, 5);
    }

    public override byte[] Serialize()
    {
        // Need 11 byte
        // 1byte for DataType =4 & 4byte for time & 1byte for bool & 5 byte for nothing
        byte[] array = new byte[LENGTH];

        array[0] = DataType; //nitro = 4

        byte[] timeArray = BitConverter.GetBytes(Time); // 4 byte
        Buffer.BlockCopy(timeArray, 0, array, 1, 4);

        // GetBytes on a bool yields one byte, 1 for true and 0 for false, which is placed at
        // offset 5.
        byte[] liftArray = BitConverter.GetBytes(isOn); // 1 byte
        Buffer.BlockCopy(liftArray, 0, array, 5, 1);

        return array;
    }
}

public class IngameDataLiftChanged : IngameData
{
    public bool isOn;

    public IngameDataLiftChanged(float time, bool newOn)
    {
        Time = time;
        isOn = newOn;
        DataType = IngameData.LIFT;

    }

    public IngameDataLiftChanged(byte[] bytes)
    {
        DataType = IngameData.LIFT;
        Time = BitConverter.ToSingle(bytes, 1);
        // Same layout as the nitro record: the flag is at byte 5, and any nonzero value reads as
        // true.
        isOn = BitConverter.ToBoolean(bytes, 5);
    }

    public override byte[] Serialize()
    {
        // Need 11 byte
        // 1byte for DataType = 5 & 4byte for time & 1byte for bool & 5 byte for nothing
        byte[] array = new byte[LENGTH];

        array[0] = DataType; //lift = 5

        byte[] timeArray = BitConverter.GetBytes(Time); // 4 byte
        Buffer.BlockCopy(timeArray, 0, array, 1, 4);

        byte[] liftArray = BitConverter.GetBytes(isOn); // 1 byte
        Buffer.BlockCopy(liftArray, 0, array, 5, 1);

        return array;
    }
}

public class IngameDataFinished : IngameData
{
    public int Multiplier;

    public IngameDataFinished(float time)
    {
        Time = time;
        DataType = IngameData.FINISH;
    }

    public IngameDataFinished(byte[] bytes)
    {
        DataType = IngameData.FINISH;
        // Only the time is decoded; a finish record carries no payload bytes.
        Time = BitConverter.ToSingle(bytes, 1);
    }

    public override byte[] Serialize()
    {
        // Need 11 byte
        // 1byte for DataType =3 & 4byte for time & bytes nothing
        byte[] array = new byte[LENGTH];

        array[0] = DataType; //Finished = 3

        byte[] timeArray = BitConverter.GetBytes(Time); // 4 byte
        Buffer.BlockCopy(timeArray, 0, array, 1, 4);
        // Bytes 5 to 10 stay zero.
        return array;
    }
}
