/*
 * Match data for one multiplayer race: the opponent's profile and car, a seed and speed, and a
 * MultiplayerData that replays a recorded opponent from two byte streams. Each stream is read
 * forward with its own cursor. Positions come out as fixed 20-byte records of five floats. Events
 * come out as IngameData.LENGTH-byte records decoded by IngameData.Deserialize. ResetIndexes
 * rewinds both cursors so the same recording can be played again from the start.
 */
using System;
using UnityEngine;

[Serializable]
public class GameData
{
    public int GameID;
    public int RoomID;
    public bool IsPlayer1;
    public GameUserData Opponent;
    public MultiplayerData MultiplayerData;
    public int Seed;
    public float Speed;
    public bool SelfFinished;
}

[Serializable]
public class GameUserData
{
    public int UserID;
    public string Name;
    public string Country;
    public int Level;
    public int Wins;
    public string PictureURL;
    public Texture2D PictureTexture;
    public MultiPlayerCarData CarData;
}

public class MultiplayerData
{
    /// <summary>
    /// Packed position records, 20 bytes each: Time, PosX, PosZ, RotationX and Score as
    /// BitConverter floats in the machine's byte order.
    /// </summary>
    public byte[] OpponentPositions;
    public byte[] IngameData;
    int OpponentPositionsIndex = 0;
    int IngameDataIndex = 0;

    public MultiplayerData(byte[] opponentPositions, byte[] ingameData)
    {
        OpponentPositions = opponentPositions;
        IngameData = ingameData;
        OpponentPositionsIndex = 0;
        IngameDataIndex = 0;
    }

    public void ResetIndexes()
    {
        OpponentPositionsIndex = 0;
        IngameDataIndex = 0;
    }

    public bool HasPositionDataLeft
    {
        // True while the cursor is below the array length; with data whose length is a multiple of
        // 20, each true result is followed by one complete record.
        get { return OpponentPositionsIndex < OpponentPositions.Length; }
    }
    public CarPositionData GetNextOppponentPosition()
    {
        CarPositionData positionData = new CarPositionData();

        // Offsets are relative to the cursor: for the second record (cursor 20) Time is read at
        // 20, PosX at 24, PosZ at 28, RotationX at 32, Score at 36, and the cursor then moves to
        // 40.
        positionData.Time = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex);
        positionData.PosX = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 4);
        positionData.PosZ = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 8);
        positionData.RotationX = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 12);
        positionData.Score = BitConverter.ToSingle(OpponentPositions, OpponentPositionsIndex + 16);

        OpponentPositionsIndex += 20;

        return positionData;
    }

    public bool HasIngameDataLeft
    {
        get
        {
            // A null event stream counts as having no events, which is what a race saved without a
            // recording yields.
            if (IngameData == null)
                return false;
            return IngameDataIndex < IngameData.Length;
        }
    }
    public IngameData GetNextIngameData()
    {
        // A fixed-size slice is copied out so Deserialize finds the type byte at index 0; the
        // cursor advances by LENGTH even when Deserialize returns null for an unknown type.
        byte[] data = new byte[global::IngameData.LENGTH];
        Array.Copy(IngameData, IngameDataIndex, data, 0, global::IngameData.LENGTH);
        IngameDataIndex += global::IngameData.LENGTH;
        return global::IngameData.Deserialize(data);
    }
}

public class CarPositionData
{
    public float Time;
    public float PosX;
    public float PosZ;
    public float RotationX;
    public float Score;

    /// <summary>
    /// Copies all five fields into a new instance, so the copy can be changed without touching this
    /// one.
    /// </summary>
    public CarPositionData Clone()
    {
        CarPositionData clone = new CarPositionData();
        clone.Time = Time;
        clone.PosX = PosX;
        clone.PosZ = PosZ;
        clone.RotationX = RotationX;
        clone.Score = Score;
        return clone;
    }
}
