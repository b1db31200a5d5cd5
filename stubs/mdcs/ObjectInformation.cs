// Stand-in for the maker's mdcs.common package: what a discovered object is and how to download it (no member is read here yet).
namespace jalridex.mdcs.common;

public class ObjectInformation;

public class DownloadObjectInformation;
