/*
 * Answer of the article search: a code plus the ids and titles of the articles found.
 */
namespace quavoza.top0CameraTool.Models.KnowledgeBase
{
    /// <summary>
    /// api/Knowledge/SearchArticleList?key=
    /// </summary>
    public class KnowledgeBaseSearchHTMLContentResponse
    {
        public int code { get; set; }
        public List<KnowledgeBaseArticleSimpleInfo> data { get; set; }
    }
}
