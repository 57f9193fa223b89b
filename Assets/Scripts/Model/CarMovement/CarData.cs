/*
 * Holds one car model's serialized base stats, upgrade caps, price and customization lists.
 * Upgrade levels, purchase state and last selections are not stored here. Each getter reads them
 * from DataController keyed by model, and the increase methods and setters write them back there.
 * An upgraded stat is base + level × factor × 0.030, and a performance rating sums the five stats
 * and truncates the result.
 */
using UnityEngine;
using System;

[Serializable()]
public class CarData
{
	public string model;
    /// <summary>
    /// Excluded from serialization, so it keeps its default unless code assigns it at runtime.
    /// </summary>
    [NonSerialized()] public int index;

    public RiderType rider;
    public int price;

	public bool hasExtraLife;
	public float maxSpeed;
	public float braking;
	public float handling;
	public float acceleration;
	public float nitro;
    public int maxSpeedMaxUpgrades;
    public int brakingMaxUpgrades;
    public int handlingMaxUpgrades;
    public int accelerationMaxUpgrades;
    public int nitroMaxUpgrades;

    /// <summary>
    /// Each upgrade level adds factor × 0.030: 4.8 for max speed, 7.5 each for braking and
    /// handling, and 3.0 for acceleration. Nitro adds 1 per level.
    /// </summary>
    private const float maxSpeedUpgradeFactor = 160f;
    private const float brakingUpgradeFactor = 250f;
    private const float handlingUpgradeFactor = 250f;
    private const float accelerationUpgradeFactor = 100f;

    public string engineSoundID;
    public int maxEngineGear;

    public float xRotationFactor = 20f;
    public float riderFoldFactor = 1f;


    public Vector2 size;
    public Vector3 hoodCameraOffset;
    public Vector3 backCameraOffset;

    public CarColor[] availableColors;
    public CarDecal[] availableDecals;
    public CarTire[] availableTires;

    /// <summary>
    /// This uses the upgrade caps. For example, five max-speed upgrades on a base of 200 contribute
    /// 224 to the sum.
    /// </summary>
    public int maxPR
    {
        get
        {
            return (int)(maxUpgradedAcceleration + maxUpgradedBraking + maxUpgradedHandling + maxUpgradedMaxSpeed + maxUpgradedNitro);
        }
    }

    public int currentPR
    {
        get
        {
            return (int)(upgradedAcceleration + upgradedBraking + upgradedHandling + upgradedMaxSpeed + upgradedNitro);
        }
    }

    public int maxSpeedUpgradeLevel
    {
        get
        {
            return DataController.instance.getMaxSpeedUpgradeLevelForCar(model);
        }
    }

    public int brakingUpgradeLevel
    {
        get
        {
            return DataController.instance.getBrakingUpgradeLevelForCar(model);
        }
    }

    public int handlingUpgradeLevel
    {
        get
        {
            return DataController.instance.getHandlingUpgradeLevelForCar(model);
        }
    }

    public int accelerationUpgradeLevel
    {
        get
        {
            return DataController.instance.getAccelerationUpgradeLevelForCar(model);
        }
    }

    public int nitroUpgradeLevel
    {
        get
        {
            return DataController.instance.getNitroUpgradeLevelForCar(model);
        }
    }

    public float upgradedMaxSpeed
    {
        get
        {
            return maxSpeed + maxSpeedUpgradeLevel * maxSpeedUpgradeFactor * 0.030f;
        }
    }

    public float upgradedBraking
    {
        get
        {
            return braking + brakingUpgradeLevel * brakingUpgradeFactor * 0.030f;
        }
    }

    public float upgradedHandling
    {
        get
        {
            return handling + handlingUpgradeLevel * handlingUpgradeFactor * 0.030f;
        }
    }

    public float upgradedAcceleration
    {
        get
        {
            return acceleration + accelerationUpgradeLevel * accelerationUpgradeFactor * 0.030f;
        }
    }

    public float upgradedNitro
    {
        get
        {
            return nitro + nitroUpgradeLevel * 1f;
        }
    }


    /// <summary>
    /// These "next" values preview the stat one level above the current level, for comparison
    /// before buying.
    /// </summary>
    public float nextUpgradedMaxSpeed
    {
        get
        {
            return maxSpeed + (maxSpeedUpgradeLevel + 1) * maxSpeedUpgradeFactor * 0.030f;
        }
    }

    public float nextUpgradedBraking
    {
        get
        {
            return braking + (brakingUpgradeLevel + 1) * brakingUpgradeFactor * 0.030f;
        }
    }

    public float nextUpgradedHandling
    {
        get
        {
            return handling + (handlingUpgradeLevel + 1) * handlingUpgradeFactor * 0.030f;
        }
    }

    public float nextUpgradedAcceleration
    {
        get
        {
            return acceleration + (accelerationUpgradeLevel + 1) * accelerationUpgradeFactor * 0.030f;
        }
    }

    public float nextUpgradedNitro
    {
        get
        {
            return nitro + (nitroUpgradeLevel + 1) * 1f;
        }
    }

    public float maxUpgradedMaxSpeed
    {
        get
        {
            return maxSpeed + maxSpeedMaxUpgrades * maxSpeedUpgradeFactor * 0.030f;
        }
    }

    public float maxUpgradedBraking
    {
        get
        {
            return braking + brakingMaxUpgrades * brakingUpgradeFactor * 0.030f;
        }
    }

    public float maxUpgradedHandling
    {
        get
        {
            return handling + handlingMaxUpgrades * handlingUpgradeFactor * 0.030f;
        }
    }

    public float maxUpgradedAcceleration
    {
        get
        {
            return acceleration + accelerationMaxUpgrades * accelerationUpgradeFactor * 0.030f;
        }
    }

    public float maxUpgradedNitro
    {
        get
        {
            return nitro + nitroMaxUpgrades * 1f;
        }
    }

    /// <summary>
    /// Price is a fixed share of the car price plus a share per level already bought, rounded down
    /// to a multiple of 100. For a 100000 car at level 2: 3030.3 + 2857.1 = 5887.4, which gives
    /// 5800. A car price under 3300 at level 0 costs 0 here. The other upgrade prices follow the
    /// same pattern with different divisors.
    /// </summary>
    public int upgradeMaxSpeedPrice
    {
        get
        {
            float price1 = (price / 33f) + (maxSpeedUpgradeLevel * price / 70f);
            return (Mathf.FloorToInt(price1 / 100f))*100;
        }
    }

    public int upgradeAccelerationPrice
    {
        get
        {
            float price1 = (price/35f) + (accelerationUpgradeLevel*price/75f);
            return (Mathf.FloorToInt(price1 / 100f))*100;
        }
    }

    public int upgradeHandlingPrice
    {
        get
        {
            float price1 = (price/50f) + (handlingUpgradeLevel*price/90f);
            return (Mathf.FloorToInt(price1 / 100f))*100;
        }
    }

    public int upgradeBrakingPrice
    {
        get
        {
            float price1 = (price / 50f) + (brakingUpgradeLevel * price / 100f);
            return (Mathf.FloorToInt(price1 / 100f))*100;
        }
    }

    public int upgradeNitroPrice
    {
        get
        {
            float price1 = (price / 30f) + (nitroUpgradeLevel * price / 50f);
            return (Mathf.FloorToInt(price1 / 100f))*100;
        }
    }

    public void increaseMaxSpeedUpgradeLevel()
    {
        DataController.instance.increaseMaxSpeedUpgradeLevel(model);
    }

    public void increaseBrakingUpgradeLevel()
    {
        DataController.instance.increaseBrakingSpeedUpgradeLevel(model);
    }

    /// <summary>
    /// Handling upgrades are stored through DataController's increaseStrafeSpeedUpgradeLevel.
    /// </summary>
    public void increaseHandlingUpgradeLevel()
    {
        DataController.instance.increaseStrafeSpeedUpgradeLevel(model);
    }

    public void increaseAccelerationUpgradeLevel()
    {
        DataController.instance.increaseAccelerationUpgradeLevel(model);
    }

    public void increaseNitroUpgradeLevel()
    {
        DataController.instance.increaseNitroUpgradeLevel(model);
    }

    /// <summary>
    /// The setter persists only the item's index, and the getter uses it to index availableColors.
    /// The array order must therefore stay stable, and an out-of-range stored index throws
    /// IndexOutOfRangeException. Decals and tires below work the same way.
    /// </summary>
    public CarColor lastSelectedColor
    {
        set
        {
            DataController.instance.setLastSelectedColorForCar(model, value.index);
        }
        get
        {
            int index = DataController.instance.getLastSelectedColorForCar(model);
            return availableColors[index];
        }
    }

    public CarDecal lastSelectedDecal
    {
        set
        {
            DataController.instance.setLastSelectedDecalForCar(model, value.index);
        }
        get
        {
            int index = DataController.instance.getLastSelectedDecalForCar(model);
            return availableDecals[index];
        }
    }

    public CarTire lastSelectedTire
    {
        set
        {
            DataController.instance.setLastSelectedTiresForCar(model, value.index);
        }
        get
        {
            int index = DataController.instance.getLastSelectedTiresForCar(model);
            return availableTires[index];
        }
    }

    /// <summary>
    /// A car with price 0 counts as owned whatever flag is stored.
    /// </summary>
    public bool isPurchased
    {
        set
        {
            DataController.instance.setCarPurchased(model, value);
        }
        get
        {
            return price == 0 || DataController.instance.isCarPurchased(model);
        }
    }
}
