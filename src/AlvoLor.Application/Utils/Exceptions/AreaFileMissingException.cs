/*
 * Exception that carries the processing case whose area file was missing, so a handler can act on
 * that case.
 */
using AlvoLor.Domain.Entities;

namespace AlvoLor.Application.Utils.Exceptions;

public class AreaFileMissingException : Exception
{
	private readonly ProcessingCase _processingCase;

	public AreaFileMissingException(string message, ProcessingCase processingCase) : base(message)
	{
		_processingCase = processingCase;
	}

	public ProcessingCase ProcessingCase => _processingCase;
}
