/// <summary>
/// The PDM's table, field and state names. It stays in the global namespace, where WPF's static
/// System.Windows.Localization cannot bind in its place.
/// </summary>
public class Localization
{
    public string DocTable => "DOCUMENT";
    public string RevTable => "REVISIONS";
    public string PcTable => "PARENT_CHILD";
    public string UidField => "UNIQUE_ID";
    public string DocUidField => "DOC_UNIQUE_ID";
    public string ChildUidField => "CHILD_UNIQUE_ID";
    public string ParentUidField => "PARENT_UNIQUE_ID";
    public string TField => "T";
    public string IdField => "ITEM_ID";
    public string Description => "DESCRIPTION";
    public string FileNameField => "FILE_NAME";
    public string RevField => "REVISION";
    public string StateField => "STATE";
    public string ApprovedByField => "APPROVED_BY";
    public string ApprovalDateField => "APPROVAL_DATE";
    public string LastModifiedDate => "LAST_MODIFIED_DATE";
    public string ReleasedState => "RELEASED";
    public string CheckedInState => "CHECKED_IN";
    public string CheckedOutString => "BEING_MODIFIED";
    public string NewState => "NEW";
    public string ObsoleteState => "OBSOLETE";
}
