/*
 * Contract for an object that receives an exception and handles it.
 */
using System;

public interface IErrorHandler
{
    void HandleError(Exception ex);
}
