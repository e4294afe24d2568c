/// <summary>
/// Which box table ServiceXml reads, chosen by the remote value "boxes_xml_id": BoxXml reads
/// listBox2, Box2Xml reads listBox3 and any other value listBox. The remote default 0 is BoxXml.
/// </summary>
public enum BoxXmlId {
	BoxXml,
	Box2Xml
}
