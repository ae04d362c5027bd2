using System;

/// <summary>
/// A comment drawn on a report page. A comment is identified by its page, author login and
/// creation time.
/// </summary>
public sealed class ReportPageComment
{
    private readonly int page;
    private readonly string authorLogin;
    private readonly string authorName;
    private readonly DateTimeOffset createdAt;

    public ReportPageComment(int page, string authorLogin, string authorName, DateTimeOffset createdAt)
    {
        this.page = page;
        this.authorLogin = authorLogin;
        this.authorName = authorName;
        this.createdAt = createdAt;
    }

    /// <summary>
    /// The report page the comment belongs to.
    /// </summary>
    public int GetPage()
    {
        return page;
    }

    /// <summary>
    /// The author's login.
    /// </summary>
    public string GetAuthorLogin()
    {
        return authorLogin;
    }

    /// <summary>
    /// The author's display name.
    /// </summary>
    public string GetAuthorName()
    {
        return authorName;
    }

    /// <summary>
    /// When the comment was created.
    /// </summary>
    public DateTimeOffset GetTimestamp()
    {
        return createdAt;
    }
}
