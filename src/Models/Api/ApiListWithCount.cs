/*
 * Pairs a result list with a total count that is set independently of the list's length.
 */
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Models.Api;

public class ApiListWithCount<T>
{
    public List<T> list { get; set; }
    public int count { get; set; }

    public ApiListWithCount(List<T> list, int count)
    {
        this.list = list;
        this.count = count;
    }
}
