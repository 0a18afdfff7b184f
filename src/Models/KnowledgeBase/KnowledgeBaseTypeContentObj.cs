/*
 * One article type: its id, its name, and the ids and titles of its articles.
 */
namespace quavoza.top0CameraTool.Models.KnowledgeBase
{
    public class KnowledgeBaseTypeContentObj
    {
        public string typeid { get; set; }
        public string typename { get; set; }
        public List<KnowledgeBaseArticleSimpleInfo> articleList { get; set; }
    }
}
