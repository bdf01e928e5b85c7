/*
 * AutoMapper profile mapping a ReceiptViewModel onto a Receipt by matching member names.
 */
using AutoMapper;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.Helpers;

public class ReceiptProfile : Profile
{
    public ReceiptProfile()
    {
        CreateMap<ReceiptViewModel, Receipt>();
    }
}
