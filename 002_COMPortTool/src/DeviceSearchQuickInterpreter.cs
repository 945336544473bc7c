/*
 * Reduces a ScanResult to one dynamic platform and one force plate, then renders both as lowercase
 * strings in a nested serializable object. The constructor picks the platform first, by priority:
 * the motion-system flag, then any result named "MotionVR+", then any named "MotionVR". Any
 * detected platform fixes the plate to MOTIONVR_PLATES. KFORCEPlate results are consulted only
 * when no platform was found.
 */
using COMPortTool;

[Serializable]
public class DeviceSearchQuickInterpreter
{
	public enum ForcePlate
	{
        NONE = -1,
        KFORCE_PLATES,
        MOTIONVR_PLATES,
        AMTI_PLATE,
        KFORCE_PLATES_V3,
    }

    public enum DynamicPlatform
	{
        NONE = -1,
        MOTIONVR,
		MOTIONVRPLUS,
		MOTIONSYSTEM,
	}

	public ForcePlate forcePlate = ForcePlate.NONE;
	public DynamicPlatform dynamicPlatform = DynamicPlatform.NONE;

	public DeviceSearchQuickInterpreter(ScanResult scanResult)
	{
		if(scanResult.motionSystemDetected)
		{
			dynamicPlatform = DynamicPlatform.MOTIONSYSTEM;
		}
        else if (scanResult.results.Any(x => x.solviraDeviceName == "MotionVR+"))
		{
			dynamicPlatform = DynamicPlatform.MOTIONVRPLUS;
		}
		else if (scanResult.results.Any(x => x.solviraDeviceName == "MotionVR"))
		{
			dynamicPlatform = DynamicPlatform.MOTIONVR;
		}
		else
		{
			dynamicPlatform = DynamicPlatform.NONE;
		}

		if (dynamicPlatform == DynamicPlatform.MOTIONSYSTEM)
		{
			forcePlate = ForcePlate.MOTIONVR_PLATES;
		}
		else if (dynamicPlatform == DynamicPlatform.MOTIONVRPLUS)
		{
			forcePlate = ForcePlate.MOTIONVR_PLATES;
		}
		else if(dynamicPlatform == DynamicPlatform.MOTIONVR)
		{
            forcePlate = ForcePlate.MOTIONVR_PLATES;
        }
        else if (scanResult.results.Any(x => x.solviraDeviceName == "KFORCEPlate" && x.version == "3"))
        {
            forcePlate = ForcePlate.KFORCE_PLATES_V3;
        }
        else if (scanResult.results.Any(x => x.solviraDeviceName == "KFORCEPlate"))
		{
            forcePlate = ForcePlate.KFORCE_PLATES;
        }
        else
        {
			forcePlate = ForcePlate.NONE;
        }		
	}

	[Serializable]
	public class DeviceOutput
	{
		[Serializable]
		public class Device
		{
			/// <summary>
			/// "none" equals the lowercased name of both NONE members, so a default Device reads
			/// the same as an undetected one.
			/// </summary>
			public string forcePlate { get; set; } = "none";
			public string dynamicPlatform { get; set; } = "none";
		}

		public Device device { get; set; } = new Device();
	}

    /// <summary>
    /// Enum names are lowercased as they stand, e.g. MOTIONVRPLUS becomes "motionvrplus" and
    /// KFORCE_PLATES_V3 becomes "kforce_plates_v3".
    /// </summary>
    public DeviceOutput ToOutput()
	{
		return new DeviceOutput()
		{
            device = new DeviceOutput.Device()
            {
				forcePlate = forcePlate.ToString().ToLowerInvariant(),
				dynamicPlatform = dynamicPlatform.ToString().ToLowerInvariant(),
			}
        };
    }
}
