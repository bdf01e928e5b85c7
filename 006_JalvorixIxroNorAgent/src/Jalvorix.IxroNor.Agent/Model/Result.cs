/*
 * Wraps either a value or an error message. Success is derived only from the message, so Ok(null)
 * still counts as a success.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model
{
	public class Result<T>
	{
		public T Value { get; set; }

		public string ErrorMessage { get; set; }

		public bool Success
		{
			get
			{
				// A whitespace-only message would read as success, which is why Error rejects such
				// messages.
				return string.IsNullOrWhiteSpace(ErrorMessage);
			}
		}

		public static Result<T> Ok(T value)
		{
			return new Result<T>() { Value = value };
		}

		public static Result<T> Error(string errorMessage)
		{
			if (string.IsNullOrWhiteSpace(errorMessage))
			{
				// Error("  ") throws here rather than producing a Result that reports success.
				throw new ArgumentNullException(nameof(errorMessage), "Error message should be not null.");
			}

			return new Result<T>() { ErrorMessage = errorMessage };
		}
	}
}
