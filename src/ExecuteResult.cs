namespace Garretor.Comms
{
	public enum ExecuteCode
	{
		OK,
		FormatNotSupported,
		FormatUnsuitable,

		Done = OK,
		SerializeFail = FormatNotSupported,
		DeserializeFail = FormatUnsuitable,
	}

	public class ExecuteResult
	{
		public ExecuteResult(ExecuteCode code)
		{
			this.Code = code;
		}

		public ExecuteCode Code { get; }
	}

	public class ExecuteResult<T>
		: ExecuteResult
	{
		public ExecuteResult(ExecuteCode code, T result)
			: base(code)
		{
			this.Result = result;
		}

		/// <summary>
		/// Keeps the code of another result, whatever its value type; the value is left default.
		/// </summary>
		public ExecuteResult(ExecuteResult other)
			: base(other.Code)
		{
		}

		public T Result { get; }
	}
}
