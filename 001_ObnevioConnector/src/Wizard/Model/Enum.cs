/*
 * Enumerations that the wizard models use for choices and option sets. The two marked Flags are
 * combined with bitwise OR and tested bit by bit.
 */
namespace Obnevio.Connector.Wizard.Model;

using System;

public enum InfoSource
{
    LFClient,
    OtherApp,
    Command,
}

/// <summary>
/// Each scan target is its own bit, so ScanToLF | ScanToOpenDoc is 0x5, and None (0) means no
/// target is set.
/// </summary>
[Flags]
enum ScanFlags
{
    None = 0x0,
    ScanToLF = 0x1,
    ScanToWA = 0x2,
    ScanToOpenDoc = 0x4,
}

enum CALDADORRepositoryType
{
    OnPremise,
    Cloud,
}

[Flags]
enum WARepositoryFlags
{
    None = 0x0,
    ShowLFServerVersion = 0x1,
    CheckWebAccessAPI = 0x2,
    AllowWebAccessAPIOnly = 0x4,
}

enum SearchType
{
    QuickSearch,
    AdvancedSearch,
}

public enum CALDADORFollowedAction
{
    StartWorkflow,
    StartBusinessProcess,
}

public enum PositionSetType
{
    DefaultPos,
    CustomizePos
}

public enum CALDADORTokenBuilderType
{
    BuiltIn = 0x0,
    Click = 0x1,
    Drag = 0x2,
    Loaded = 0x4,
    OCR = 0x8,
}

enum CALDADORCommitMethod
{
    None = 0x0,
    CommitControl = 0x1,
    SendKeyboardEnter = 0x2
}

/// <summary>
/// How a repository model signs in. The web-access models name Windows and Prompt
/// WindowsAuthentication and UserAuthentication.
/// </summary>
enum AuthenticationType
{
    Windows,
    Prompt,
    LFDS,
    /// <summary>
    /// The aliases reuse existing values: Windows and WindowsAuthentication are both 0, Prompt and
    /// UserAuthentication are both 1, and LFDS stays 2.
    /// </summary>
    WindowsAuthentication = Windows,
    UserAuthentication = Prompt,
}
