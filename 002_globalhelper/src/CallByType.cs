/*
 * Names four kinds of call: get, let, method and set.
 */
namespace global.helper {
	public enum CallByType {
		Get,
		Let,
		Method,
		Set
	}

}
