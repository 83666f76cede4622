// Run by PhotoshopComEngine after "var request = <request JSON>;". ExtendScript (ES3): there is no JSON object,
// so the answer is built by hand. Stages: open, transparency, spots, save; a failure answers the stage's name.

function cid(code) { return charIDToTypeID(code); }

function quote(text) {
    if (text === null || text === undefined) return "null";
    var out = "\"";
    for (var i = 0; i < text.length; i++) {
        var ch = text.charAt(i), code = text.charCodeAt(i);
        if (ch === "\"" || ch === "\\") out += "\\" + ch;
        else if (code < 32) out += "\\u" + ("000" + code.toString(16)).slice(-4);
        else out += ch;
    }
    return out + "\"";
}

function answer(succeeded, outputPath, channels, failingStage, error) {
    var names = [];
    for (var i = 0; i < channels.length; i++) names.push(quote(channels[i]));
    return "{\"succeeded\":" + succeeded + ",\"outputPath\":" + quote(outputPath)
        + ",\"channels\":[" + names.join(",") + "],\"failingStage\":" + quote(failingStage)
        + ",\"error\":" + quote(error) + "}";
}

function hasSelection(doc) {
    try { return doc.selection.bounds !== null; } catch (e) { return false; }
}

// A new alpha channel, white where `source` (the layer's transparency when null) is at least `level`.
function mask(doc, source, level) {
    if (source) {
        doc.selection.load(source);
    } else {
        var d = new ActionDescriptor(), target = new ActionReference(), from = new ActionReference();
        target.putProperty(cid("Chnl"), cid("fsel"));
        from.putEnumerated(cid("Chnl"), cid("Chnl"), cid("Trsp"));
        d.putReference(cid("null"), target);
        d.putReference(cid("T   "), from);
        executeAction(cid("setd"), d, DialogModes.NO);
    }
    var channel = doc.channels.add();
    doc.selection.store(channel);
    doc.selection.deselect();
    doc.activeChannels = [channel];
    var threshold = new ActionDescriptor();
    threshold.putInteger(cid("Lvl "), level);
    executeAction(cid("Thrs"), threshold, DialogModes.NO);
    doc.activeChannels = doc.componentChannels;
    return channel;
}

// Fills the selection of the active channels with `percent` % ink; DARKEN keeps the higher ink.
function fill(doc, percent, mode) {
    if (!hasSelection(doc)) return;
    var ink = new SolidColor();
    ink.gray.gray = percent;
    doc.selection.fill(ink, mode, 100, false);
}

function openPdf() {
    var options = new PDFOpenOptions();
    options.usePageNumber = true;
    options.page = request.pageNumber;
    options.resolution = request.dpi;
    options.antiAlias = request.antiAlias;
    options.mode = OpenDocumentMode.RGB;
    return app.open(new File(request.sourcePdfPath), options);
}

// Clears every pixel less opaque than the threshold.
function removeTransparency(doc, threshold) {
    var keep = mask(doc, null, threshold);
    doc.selection.load(keep);
    doc.selection.invert();
    if (hasSelection(doc)) doc.selection.clear();
    doc.selection.deselect();
    keep.remove();
}

// The UnderbaseComposer rule: the footprint (alpha above 0) contracted or expanded gets under-colour, white pixels
// (R, G and B all at least 255 - fuzziness % of 255) get under-white, and the higher ink wins.
function addSpot(doc, spot) {
    var level = 255 - Math.round(Math.min(Math.max(spot.fuzziness, 0), 100) * 255 / 100);
    var masks = [mask(doc, null, 1)];
    for (var i = 0; level > 0 && i < 3; i++) masks.push(mask(doc, doc.componentChannels[i], level));

    var channel = doc.channels.add();
    channel.kind = ChannelType.SPOTCOLOR;
    channel.name = spot.name;
    doc.activeChannels = [channel];
    doc.selection.selectAll();
    fill(doc, 0, ColorBlendMode.NORMAL);

    doc.selection.load(masks[0]);
    var by = new UnitValue(spot.modifyValuePx, "px");
    if (spot.modifyValuePx > 0 && spot.modification === "Contract") doc.selection.contract(by);
    if (spot.modifyValuePx > 0 && spot.modification === "Expand") doc.selection.expand(by);
    fill(doc, spot.underColorPercent, ColorBlendMode.DARKEN);

    doc.selection.load(masks[0]);
    for (i = 1; i < masks.length; i++) doc.selection.load(masks[i], SelectionType.INTERSECT);
    fill(doc, spot.underWhitePercent, ColorBlendMode.DARKEN);

    doc.selection.deselect();
    for (i = 0; i < masks.length; i++) masks[i].remove();
    doc.activeChannels = doc.componentChannels;
}

// Saves to the output and closes when auto-saving; otherwise leaves the document open for the operator (null).
function save(doc) {
    if (!request.autoSave) return null;
    var options;
    if (request.output.format === "Pdf") {
        options = new PDFSaveOptions();
        options.spotColors = true;
        options.alphaChannels = false;
        options.layers = false;
    } else {
        options = new TiffSaveOptions();
        options.spotColors = true;
        options.alphaChannels = false;
        options.transparency = true;
        options.layers = false;
    }
    doc.saveAs(new File(request.output.folder + "/" + request.output.fileName), options, false, Extension.LOWERCASE);
    var path = doc.fullName.fsName;
    doc.close(SaveOptions.DONOTSAVECHANGES);
    return path;
}

function run() {
    var stage = "open", channels = [], dialogs = app.displayDialogs;
    try {
        app.displayDialogs = DialogModes.NO;
        var doc = openPdf();
        if (request.removalThreshold !== null && request.removalThreshold !== undefined) {
            stage = "transparency";
            removeTransparency(doc, request.removalThreshold);
        }
        stage = "spots";
        for (var i = 0; i < request.spots.length; i++) {
            addSpot(doc, request.spots[i]);
            channels.push(request.spots[i].name);
        }
        stage = "save";
        return answer(true, save(doc), channels, null, null);
    } catch (e) {
        return answer(false, null, channels, stage, String(e.message || e));
    } finally {
        app.displayDialogs = dialogs;
    }
}

run();
