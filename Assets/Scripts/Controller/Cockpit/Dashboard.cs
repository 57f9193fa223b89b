/*
 * Drives one cockpit gauge from the CarController on this object or its nearest ancestor. It shows
 * speed, RPM, gear or distance as a rotating needle, a text readout or a bar stretched along X.
 * Start finds the car and caches the part for the chosen style, and Update recomputes the reading
 * every frame. The speed unit is read from DataController at start and kept current through the
 * speedUnitChanged event while the gauge is enabled.
 */
using UnityEngine;

public class Dashboard : MonoBehaviour {

	public DashboardType dashboardType;
	public IndicatorType indicatorType;
	public GameObject indicatorObj;
	[Header("For Analog Indicator")]
	public float minAngle;
	public float maxAngle = 180;
	public float maxValue = 100;
	
	Transform analog;
	TextMesh digital;
	Transform bar;
	float nextUIUpdate;
	CarController carController;
    bool speedUnitKMH = true;

    // Use this for initialization
    void Start () {
	
		Transform t = transform;
		// Climbs from this object through its parents until one carries a CarController, so the
		// gauge can sit anywhere under the car.
		while(t.GetComponent<CarController>() == null)
		{
			t = t.parent;
		}
		carController = t.GetComponent<CarController>();
		
		// Analog
		if(indicatorType == IndicatorType.Analog)
		{
			analog = indicatorObj.transform;
		}
		// Digital
		else if(indicatorType == IndicatorType.Digital)
		{
			digital = indicatorObj.GetComponent<TextMesh>();
		}
		// Bar
		else if(indicatorType == IndicatorType.Bar)
		{
			bar = indicatorObj.transform;
		}

        speedUnitKMH = DataController.instance.speedUnitKMH;
    }
	
	// Update is called once per frame
	void Update () {
		
		// convert speed into current unit - miles/kms
		float currentSpeed = carController.currentSpeed * (speedUnitKMH ? 1f : 0.6213712f);

		// Analog
		if(indicatorType == IndicatorType.Analog)
		{
			Quaternion rotation = Quaternion.identity;
			float value = 0;
			if(dashboardType == DashboardType.Speed)
			{
				value = currentSpeed;
			}
			else if(dashboardType == DashboardType.Rpm)
			{
				value = carController.currentRPM;
			}
			// Only Z is driven; X and Y keep their current values. Example: minAngle 0, maxAngle
			// 180, maxValue 100 and 50 km/h give 90 degrees. The value is not clamped, so readings
			// above maxValue swing past maxAngle, and Gear or Distance leave value at 0, which
			// parks the needle at minAngle.
			rotation = Quaternion.Euler(analog.localEulerAngles.x, analog.localEulerAngles.y, minAngle + (value / maxValue) * (maxAngle - minAngle));
			analog.localRotation = rotation;
		}
		// Digital
		else if(indicatorType == IndicatorType.Digital)
		{
			// The text refreshes at most every 0.1 seconds, and Ceil rounds up, so 12.1 shows as
			// 13.
			if(nextUIUpdate < Time.time)
			{
				nextUIUpdate =Time.time + 0.1f;
				if(dashboardType == DashboardType.Speed)
				{
					digital.text = Mathf.Ceil(currentSpeed).ToString();
				}
				else if(dashboardType == DashboardType.Rpm)
				{
					digital.text = Mathf.Ceil(carController.currentRPM).ToString();
				}
				else if(dashboardType == DashboardType.Gear)
				{
					digital.text = carController.currentGear.ToString();
				}
				else if(dashboardType == DashboardType.Distance)
				{
					digital.text = string.Format("{0:0.00}", carController.getDistance());
				}
			}
		}
		// Bar
		else if(indicatorType == IndicatorType.Bar)
		{
			float value = 0;
			if(dashboardType == DashboardType.Speed)
			{
				value = currentSpeed;
			}
			else if(dashboardType == DashboardType.Rpm)
			{
				value = carController.currentRPM;
			}
			else if(dashboardType == DashboardType.Gear)
			{
				value = carController.currentGear;
			}
			else if(dashboardType == DashboardType.Distance)
			{
				value = carController.getDistance();
			}
			// minAngle and maxAngle are reused here as the X scale range. Lerp clamps value /
			// maxValue to 0..1, so with a range of 0 to 1 and maxValue 100, a speed of 150 still
			// gives a scale of 1.
			bar.localScale = new Vector3(Mathf.Lerp(minAngle, maxAngle, value / maxValue), bar.localScale.y, bar.localScale.z);
		}
		
		
	}

    #region ENABLE DISABLE EVENT
    void OnEnable()
    {
        // This is a static event, so OnDisable has to remove the handler to keep disabled gauges
        // from being called.
        DataController.speedUnitChanged += speedUnitChanged;
    }

    void OnDisable()
    {
        DataController.speedUnitChanged -= speedUnitChanged;
    }
    #endregion


    void speedUnitChanged(bool newUnit)
    {
        speedUnitKMH = newUnit;
    }
}
