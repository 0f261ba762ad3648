/*
 * Marks a map from XML to data; groups name it in their error records.
 */
namespace XmlMapper.Dto
{
    public interface IXmlMap
    {
    }
}
