namespace GARVAREN.Soraco
{
    /// <summary>
    /// The user's details for a trial licence.
    /// </summary>
    internal class UserInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }
    }
}
