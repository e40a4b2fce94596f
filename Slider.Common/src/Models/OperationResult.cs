/*
 * Result wrapper: the non-generic struct's factories build an OperationResult<TResult> with
 * Successfully set and either Result or Error filled, leaving the other field at its default.
 */
namespace Slider.Common.Models
{
	public struct OperationResult
	{
		public static OperationResult<TResult> Success<TResult>(TResult resut)
		{
			return new OperationResult<TResult>
			{
				Successfully = true,
				Result = resut
			};
		}

		public static OperationResult<TResult> Fail<TResult>(string message)
		{
			return new OperationResult<TResult>
			{
				Successfully = false,
				Error = message
			};
		}
	}

	public struct OperationResult<TResult>
	{
		public bool Successfully;
		public TResult Result;
		public string Error;
	}
}
