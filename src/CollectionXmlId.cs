/// <summary>
/// Which collection table ServiceXml reads, chosen by the remote value "collections_xml_id":
/// CollectionXml, the remote default 0, reads listCollection and any other value listCollection2.
/// </summary>
public enum CollectionXmlId {
	CollectionXml
}
