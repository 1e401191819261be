/*
 * Error categories for local-mode data model operations, with NoError first.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.Datamodel;

public enum DataModelError
{
    NoError,
    DataValidationError,
    TokenError,
    CommunicationError,
    UnKnown
}
