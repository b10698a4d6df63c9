/// <summary>
/// Values shared with the accounts server.
/// </summary>
public class NorvitiaCommon
{
	/// <summary>
	/// Sent as "ReqType" and echoed back as the first field of the reply; None (0) is what a reply
	/// whose first field does not parse maps to.
	/// </summary>
	public enum RequestType
	{
		None = 0,
		CheckDeviceId = 1,
		DeleteAccount = 2,
		GetSave = 3,
		GetSavenumber = 4,
		LoginWithPwd = 5,
		RegisterNewUser = 6,
		RemoveDevice = 7,
		ResetProgress = 8,
		RetrievePwd = 9,
		SetSave = 10
	}
}
