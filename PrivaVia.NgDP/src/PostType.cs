/*
 * The two post types, with names kept in upper case.
 */
namespace PrivaVia.NgDP;

public enum PostType { VIRKSOMHEDSPOST, MYNDIGHEDSPOST }
