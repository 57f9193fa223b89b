/*
 * Serializable holder for a multiplayer car's model name, CarPR, colour, decal and tire IDs, and
 * five performance values. The constructor copies each parameter into its matching field without
 * validation. The results screen reads CarModel to look up the car and shows the opponent's CarPR.
 */
using System;

[Serializable]
public class MultiPlayerCarData
{
    public string CarModel;         //string
    public int CarPR;               //int

    public int ColorID;
    public int DecalID;
    public int TireID;
    public float MaxSpeed;            //float
    public float Braking;             //float
    public float Handling;            //float
    public float Acceleration;        //float
    public float Nitro;               //float

    public MultiPlayerCarData(string carModel, int carPr, int color, int decalId, int tireId,
        float maxSpeed, float braking, float handling, float acceleration, float nitro)
    {
        CarModel = carModel;
        CarPR = carPr;
        ColorID = color;
        DecalID = decalId;
        TireID = tireId;
        MaxSpeed = maxSpeed;
        Braking = braking;
        Handling = handling;
        Acceleration = acceleration;
        Nitro = nitro;
    }
}
