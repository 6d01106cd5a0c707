/* Stand-in for Windows Installer's msi.dll: the entry points DTF calls, over
 * Debian's libmsi. An installed product's package is $MSI_PRODUCTS/<code>.msi. */
#include <libmsi.h>

#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_FUNCTION_FAILED 1627

static gpointer handles[4096];
#define get_handle(handle) handles[(unsigned)(handle) % 4096]

static unsigned result(gpointer object, int *handle)
{
    for (*handle = 1; object != NULL && *handle < 4096; (*handle)++)
    {
        if (handles[*handle] == NULL)
        {
            handles[*handle] = object;
            return 0;
        }
    }
    *handle = 0;
    return ERROR_FUNCTION_FAILED;
}

#define utf8(text) g_utf16_to_utf8(text, -1, NULL, NULL, NULL)

static unsigned put_string(const gchar *text, gunichar2 *buffer, unsigned *size)
{
    glong length = 0;
    g_autofree gunichar2 *wide = g_utf8_to_utf16(text ? text : "", -1, NULL, &length, NULL);
    unsigned ret = (buffer == NULL || *size > length) ? 0 : ERROR_MORE_DATA;
    if (buffer != NULL && ret == 0)
        memcpy(buffer, wide, (length + 1) * sizeof(gunichar2));
    *size = length;
    return ret;
}

unsigned MsiOpenDatabase(const gunichar2 *path, gintptr mode, int *handle)
{
    g_autofree gchar *name = utf8(path);
    /* A patch file (mode 0x20) opens read-only, as a plain database. */
    return result(libmsi_database_new(name, (mode & 0xf) == 0 ? LIBMSI_DB_FLAGS_READONLY : 0, NULL, NULL), handle);
}

int MsiGetDatabaseState(int database)
{
    return libmsi_database_is_readonly(get_handle(database)) ? 0 : 1;
}

unsigned MsiGetSummaryInformation(int database, const gunichar2 *path, unsigned updateCount, int *handle)
{
    return result(libmsi_summary_info_new(get_handle(database), updateCount, NULL), handle);
}

unsigned MsiSummaryInfoGetProperty(int summary, unsigned property, unsigned *type, int *value, gint64 *filetime, gunichar2 *buffer, unsigned *size)
{
    LibmsiSummaryInfo *si = get_handle(summary);
    LibmsiPropertyType kind = libmsi_summary_info_get_property_type(si, property, NULL);
    /* VT_EMPTY, VT_I4, VT_LPSTR, VT_FILETIME */
    *type = (unsigned[]){ 0, 3, 30, 64 }[kind];
    if (kind == LIBMSI_PROPERTY_TYPE_INT)
        *value = libmsi_summary_info_get_int(si, property, NULL);
    if (kind == LIBMSI_PROPERTY_TYPE_FILETIME)
        *filetime = libmsi_summary_info_get_filetime(si, property, NULL);
    return kind == LIBMSI_PROPERTY_TYPE_STRING ? put_string(libmsi_summary_info_get_string(si, property, NULL), buffer, size) : 0;
}

unsigned MsiDatabaseOpenView(int database, const gunichar2 *query, int *handle)
{
    g_autofree gchar *sql = utf8(query);
    return result(libmsi_query_new(get_handle(database), sql, NULL), handle);
}

unsigned MsiViewExecute(int view, int record)
{
    return libmsi_query_execute(get_handle(view), get_handle(record), NULL) ? 0 : ERROR_FUNCTION_FAILED;
}

unsigned MsiViewFetch(int view, int *handle)
{
    return result(libmsi_query_fetch(get_handle(view), NULL), handle) ? ERROR_NO_MORE_ITEMS : 0;
}

unsigned MsiViewGetColumnInfo(int view, unsigned info, int *handle)
{
    return result(libmsi_query_get_column_info(get_handle(view), info, NULL), handle);
}

unsigned MsiRecordGetFieldCount(int record)
{
    return libmsi_record_get_field_count(get_handle(record));
}

unsigned MsiRecordGetString(int record, unsigned field, gunichar2 *buffer, unsigned *size)
{
    g_autofree gchar *text = libmsi_record_get_string(get_handle(record), field);
    return put_string(text, buffer, size);
}

int MsiRecordGetInteger(int record, unsigned field)
{
    return libmsi_record_get_int(get_handle(record), field);
}

/* MSICONDITION: 0 false, 1 true, 2 no such table. */
int MsiDatabaseIsTablePersistent(int database, const gunichar2 *table)
{
    g_autoptr(GError) error = NULL;
    g_autofree gchar *name = utf8(table);
    return libmsi_database_is_table_persistent(get_handle(database), name, &error) ? 1 : (error ? 2 : 0);
}

unsigned MsiCloseHandle(int handle)
{
    if (get_handle(handle) != NULL)
        g_object_unref(get_handle(handle));
    get_handle(handle) = NULL;
    return 0;
}

int MsiSetInternalUI(int level, void **window)
{
    static int current = 5;
    int previous = current;
    current = level;
    return previous;
}

unsigned MsiOpenProduct(const gunichar2 *product, int *handle)
{
    g_autofree gchar *code = utf8(product);
    g_autofree gchar *path = g_strdup_printf("%s/%s.msi", g_getenv("MSI_PRODUCTS"), code);
    return g_getenv("MSI_PRODUCTS") && g_file_test(path, G_FILE_TEST_IS_REGULAR)
        ? result(libmsi_database_new(path, LIBMSI_DB_FLAGS_READONLY, NULL, NULL), handle) : ERROR_UNKNOWN_PRODUCT;
}

int MsiGetMode(int install, unsigned mode)
{
    return 0;
}

/* A session's handle is its package's database. */
int MsiGetActiveDatabase(int install)
{
    int handle = 0;
    result(get_handle(install) ? g_object_ref(get_handle(install)) : NULL, &handle);
    return handle;
}
