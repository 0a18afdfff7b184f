/*
 * Answer of the type list: a code plus each type along with its articles.
 */
namespace quavoza.top0CameraTool.Models.KnowledgeBase
{
    /// <summary>
    /// api/Knowledge/GetTypeList?hasContent=1
    /// </summary>
    public class KnowledgeBaseTypeContentResponse
    {
        public int code { get; set; }
        public List<KnowledgeBaseTypeContentObj> data { get; set; }
    }
}
