/*
 * Server response status codes, with SUCCESS as 0 and each other case numbered explicitly from 1
 * to 12.
 */
namespace Drasania.Net
{
	public enum ResponseStatus {
		SUCCESS = 0,
		INVALID_CREDENTIALS = 1,
		INVALID_ACCESS_TOKEN = 2,
		DEVICE_NOT_VERIFIED = 3,
		DEVICE_BANNED = 4,
		EXTERNAL_SERVICE_TIMEOUT = 5,
		OLD_VERSION = 6,
		USER_MESSAGE = 7,
		WRONG_PARAMETERS = 8,
		FAILED = 9,
		BELONGS_TO_OTHER_USER = 10,
		WWW_ERROR = 11,
		INVALID_RESPONSE = 12
	}
}
