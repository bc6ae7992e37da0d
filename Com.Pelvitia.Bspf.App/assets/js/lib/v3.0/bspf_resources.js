/* The client's texts and code lists: the client's server appends bspf.MessageResources, bspf.ControlResources and bspf.CDef. */
window.bspf = window.bspf || {};
