// 026's setup view models use Acquire's SamplingRateViewModel (007, the one copy): the callers keep the short name.
global using SamplingRateViewModel = ralvaTra.Acquire.ViewModels.SamplingRateViewModel;
