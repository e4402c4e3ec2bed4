/*
 * Builds the warning notifications raised for area files. One covers files that are not valid
 * geo-packages or have no geometries, one covers geometry issues that block creation, and one
 * covers swapped coordinates. Each is marked action-required at warning level and embeds the file
 * name in its body.
 */
using AlvoLor.Application.Requests;

namespace AlvoLor.Application.Utils;

public static class NotificationRequestHelper
{
	public static NotificationRequest GetInvalidAreaFileNotificationRequest(string fileName)
	{
		return new NotificationRequest(
			"Area file is invalid",
			$"Area file '{fileName}' defined in your Ledningsägaremodul has no geometries or is not a valid geo-package file." +
			$"See logs to verify the issue. File moved to rejected folder.",
			NotificationTypeEnum.ActionRequired,
			NotificationLevelEnum.Warning);
	}

	public static NotificationRequest GetInvalidAreaGeometriesNotificationRequest(string fileName)
	{
		return new NotificationRequest(
			"Area file has issues",
			$"Area file '{fileName}' defined in your Ledningsägaremodul has some issues and cannot be created." +
			"See logs to verify the issue. File moved to rejected folder.",
			NotificationTypeEnum.ActionRequired,
			NotificationLevelEnum.Warning);
	}

	/// <summary>
	/// Unlike the other two messages, this one does not say the file was moved to the rejected
	/// folder. Instead it states the expected coordinate order.
	/// </summary>
	public static NotificationRequest GetSwappedCoordinatesNotificationRequest(string fileName)
	{
		return new NotificationRequest(
			"Area file has swapped geometries",
			$"Area file '{fileName}' defined in your Ledningsägaremodul has geometries which have the coordinates in the wrong order." +
			"Ensure that they are in the format (longitude, latitude) / (east, north) / (x, y)",
			NotificationTypeEnum.ActionRequired,
			NotificationLevelEnum.Warning);
	}
}
