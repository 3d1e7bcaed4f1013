/*
 * Tag values: FILE 0, FOLDER 1, 2 skipped, STR 3 through UINT64 9, MAX 10.
 */
namespace Storage
{
  public enum eStags
  {
    eSTAG_UNKNOWN = -1,

    eSTAG_FILE,
    eSTAG_FOLDER,

    eSTAG_STR = 3,
    eSTAG_INT,

    eSTAG_UINT,
    eSTAG_FLOAT,

    eSTAG_DOUBLE,
    eSTAG_INT64,

    eSTAG_UINT64,
    eSTAG_MAX
  }
}
