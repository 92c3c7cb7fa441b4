-- PostgreSQL schema of the examination system (stands in for the SQL Server database).
-- All names in lower case, so that ExamId, ExamID and examid meet.

-- AcademicYearDAL -> AcademicYear
CREATE TABLE academicyear (
    id serial PRIMARY KEY,
    iscurrent integer,
    name text,
    startyear integer
);

-- AmbiguousDetailsDAL -> AmbiguousDetails
CREATE TABLE ambiguousdetails (
    id serial PRIMARY KEY,
    adoptedcause integer,
    adopteddiff double precision,
    adopteddiffsource text,
    adoptedfinalscorecause integer,
    asdid integer,
    diffs_rounded1 text,
    diffs_rounded2 text,
    disposed integer,
    examid integer,
    finalscore double precision,
    firstreviewscore double precision,
    generatedtime timestamp,
    groupleadername text,
    groupleaderuserid integer,
    isinexpertpool integer,
    judgegroupid integer,
    judger_1 integer,
    judger_2 integer,
    judger_3 integer,
    noambiguous integer,
    probid integer,
    processedtime timestamp,
    processphase integer,
    proficientname text,
    score double precision,
    score_1 double precision,
    score_2 double precision,
    score_3 double precision,
    specialist integer,
    specialisticscore double precision,
    thresholdvalue double precision,
    username_1 text,
    username_2 text,
    username_3 text
);

-- AnswerSheetDAL -> AnswerSheet
CREATE TABLE answersheet (
    id serial PRIMARY KEY,
    centerstudentstate integer,
    classid integer,
    classname text,
    delaytimes integer,
    examendtime timestamp,
    examid integer,
    examname text,
    examsessionid integer,
    examstarttime timestamp,
    examstate integer,
    handintime timestamp,
    idcardnumber text,
    ipaddress text,
    ismanulsubmit integer,
    isonline integer,
    lastcontact timestamp,
    objectivescore double precision,
    paperid integer,
    paperjudgestate integer,
    papername text,
    paperscore double precision,
    personnumber text,
    ranking integer,
    schoolid integer,
    schoolname text,
    scorelevel integer,
    sex integer,
    studentname text,
    studentstate integer,
    subjectivescore double precision,
    subpassed integer,
    testcardnum text,
    timedelay integer,
    totalscore double precision,
    userid integer
);

-- AnswerSheetDetailDAL -> AnswerSheetDetail
CREATE TABLE answersheetdetail (
    id serial PRIMARY KEY,
    answersheetid integer,
    difficulty double precision,
    difficultylevel integer,
    examid integer,
    hascounted integer,
    hassubmit integer,
    innerindex integer,
    inputtype integer,
    isobject integer,
    isprocessingjudge integer,
    judgestandardcount integer,
    judgestate integer,
    kpid integer,
    kpids text,
    objectprobanswer text,
    paperid integer,
    probid integer,
    proid integer GENERATED ALWAYS AS (probid) STORED, -- the problem id under the name JudgeManageBLL's SQL orders by
    problemscore double precision,
    problemtypeid integer,
    schoolid integer,
    score double precision,
    studentobjectanswer text,
    studentsubjectanswer bytea,
    studentsubjectfilename text,
    studentsubjectfiletype text
);

-- BaseCodeDAL -> BaseCode
CREATE TABLE basecode (
    id serial PRIMARY KEY,
    code text,
    code_type text,
    name text
);

-- Base codes the code reads: administrative areas (code type 行政区划; province NN0000, city NNNN00,
-- county) and the preset grades (code type NJ, codes as GradeBLL and CClassBLL count them).
INSERT INTO basecode (code, code_type, name) VALUES
    ('110000', '行政区划', '北京市'),
    ('110100', '行政区划', '北京市市辖区'),
    ('110101', '行政区划', '东城区'),
    ('110102', '行政区划', '西城区'),
    ('120000', '行政区划', '天津市'),
    ('120100', '行政区划', '天津市市辖区'),
    ('120101', '行政区划', '和平区'),
    ('7', 'NJ', '初一'),
    ('8', 'NJ', '初二'),
    ('9', 'NJ', '初三'),
    ('10', 'NJ', '高一'),
    ('11', 'NJ', '高二'),
    ('12', 'NJ', '高三');

-- BigExamAdminDAL -> BigExamAdmin
CREATE TABLE bigexamadmin (
    id serial PRIMARY KEY,
    admintype integer,
    admintypename text,
    email text,
    examcenterid integer,
    examcentername text,
    examid integer,
    examname text,
    examroomid integer,
    examsessionid integer,
    examsessionname text,
    password text,
    qq text,
    roomname text,
    sessionendtime text,
    sessionstarttime text,
    userid integer,
    username text
);

-- CenterExamLogDAL -> CenterExamLog
CREATE TABLE centerexamlog (
    id serial PRIMARY KEY,
    examid integer,
    examroomid integer,
    examsessionid integer,
    operatetime timestamp,
    operationinfo text,
    operationtype integer,
    operatorid integer,
    receiverid integer
);

-- ClasseDAL -> Classe
CREATE TABLE classe (
    id serial PRIMARY KEY,
    academicstartyear integer,
    academicyearid integer,
    canredividedcount integer,
    canupgrated integer,
    classname text,
    classnumber integer,
    createdate text,
    gradecode integer,
    gradeid integer,
    gradename text,
    hasdividedcount integer,
    hasupgrated integer,
    nonedividedcount integer,
    normalstatusstudentcount integer,
    schoolid integer,
    schoolname text,
    studentcount integer
);

-- ClassRoomDAL -> ClassRoom
CREATE TABLE classroom (
    id serial PRIMARY KEY,
    computercount integer,
    iprange text,
    location text,
    roomname text,
    schoolid integer
);

-- ComBaseRoleDAL -> ComBaseRole
CREATE TABLE combaserole (
    id serial PRIMARY KEY,
    group_id integer,
    realname text,
    user_id integer,
    username text
);

-- ComCampusBaseInfoDAL -> ComCampusBaseInfo
CREATE TABLE comcampusbaseinfo (
    id serial PRIMARY KEY,
    schoolid integer
);

-- ComDepartureDataDAL -> ComDepartureData
CREATE TABLE comdeparturedata (
    id serial PRIMARY KEY,
    userid integer
);

-- ComDimissionDataDAL -> ComDimissionData
CREATE TABLE comdimissiondata (
    id serial PRIMARY KEY,
    userid integer
);

-- ComGroupDAL -> ComGroup
CREATE TABLE comgroup (
    id serial PRIMARY KEY,
    admindepartment text,
    adminrealname text,
    adminusername text,
    areacode text,
    code text,
    contact text,
    email text,
    governareacode text,
    group_flag integer,
    mobile text,
    name text,
    parent_id integer,
    password text,
    path text,
    phone text,
    qq text,
    status integer
);

-- ComInterDepartmentalDAL -> ComInterDepartmental
CREATE TABLE cominterdepartmental (
    id serial PRIMARY KEY,
    ngroup_id integer,
    userid integer
);

-- ComOrganizationDAL -> ComOrganization
CREATE TABLE comorganization (
    id serial PRIMARY KEY,
    address text,
    englishname text,
    holdtypecode text,
    name text,
    responsiblepersonname text,
    shortname text,
    superiorno integer
);

-- ComPersonnelChangeDAL -> ComPersonnelChange
CREATE TABLE compersonnelchange (
    id serial PRIMARY KEY,
    group_id integer,
    userid integer
);

-- ComSourceDataDAL -> ComSourceData
CREATE TABLE comsourcedata (
    id serial PRIMARY KEY,
    userid integer
);

-- ComStudentInfoChangeDAL -> ComStudentInfoChange
CREATE TABLE comstudentinfochange (
    id serial PRIMARY KEY
);

-- ComStudyResumeDAL -> ComStudyResume
CREATE TABLE comstudyresume (
    id serial PRIMARY KEY,
    userid integer
);

-- ComWorkResumeDAL -> ComWorkResume
CREATE TABLE comworkresume (
    id serial PRIMARY KEY,
    userid integer
);

-- CustomIpBaseDAL -> CustomIpBase
CREATE TABLE customipbase (
    id serial PRIMARY KEY,
    ip text,
    permision integer
);

-- DBBackUpDAL -> DBBackUp
CREATE TABLE dbbackup (
    id serial PRIMARY KEY,
    backupfilepath text,
    backupstate integer,
    backuptime timestamp,
    backuptype integer,
    fullbackupfilepath text,
    name text,
    remarks text
);

-- SystemBizDAL: checksum of each table's data at the last full backup (base of the differential backups)
CREATE TABLE dbbackupbase (
    tablename text PRIMARY KEY,
    checksum text
);

-- ExamCentersDAL -> ExamCenter
CREATE TABLE examcenter (
    id serial PRIMARY KEY,
    code text,
    examid integer,
    name text,
    schoolid integer,
    schoolparentid integer,
    studentcount integer
);

-- ExamFeeDAL -> ExamFee
CREATE TABLE examfee (
    id serial PRIMARY KEY,
    companyid integer,
    examid integer,
    orgid integer,
    payed integer
);

-- ExamIdentityUserBindInfosDAL -> ExamIdentityUserBindInfos
CREATE TABLE examidentityuserbindinfos (
    id serial PRIMARY KEY,
    examid integer,
    identitytype integer,
    userid integer
);

-- ExamDAL -> Exams
CREATE TABLE examinfo (
    id serial PRIMARY KEY,
    actualstudentcount integer,
    allowsubmitendtime timestamp,
    answeredsheetcount integer,
    answeredsheetwhichhasansweredsubjectdetailcount integer,
    arrangementmode integer,
    completedcount integer,
    createdpapercount integer,
    createdtime timestamp,
    createrid integer,
    creatername text,
    descriptionfile bytea,
    descriptionfilename text,
    detailjudgedcount integer,
    detailneedjudgecount integer,
    detailwaitjudgecount integer,
    errorlogid integer,
    examclasses text,
    examendtime timestamp,
    exammode integer,
    examname text,
    examnote text,
    exampassword text,
    examsessioncount integer,
    examstarttime timestamp,
    examstate integer,
    examtime integer,
    judgedsheetcount integer,
    judgehasopened integer,
    judgemode integer,
    judgestate integer,
    judgetype integer,
    latestentertime integer,
    leastnumberofjudgersperasd integer,
    logintype integer,
    mintime integer,
    multinotallrightscore double precision,
    packagedownloadclosetime timestamp,
    packagedownloadopentime timestamp,
    packageuploadclosetime timestamp,
    packageuploadopentime timestamp,
    papersolution integer,
    papertype integer,
    passscore double precision,
    proficientisarbiter integer,
    randomarrange integer,
    solutionname text,
    state integer,
    stdentinfodesc text,
    studentcount integer,
    thresholdrate double precision,
    useexistroom integer
);

-- ExamKPDAL -> ExamKP
CREATE TABLE examkp (
    id serial PRIMARY KEY,
    examid integer,
    kpavaragescore double precision,
    kpid integer,
    kpname text,
    kpscorerate double precision,
    kptotoalscore double precision,
    schoolid integer
);

-- ExamOpenInfoDAL -> ExamOpenInfo
CREATE TABLE examopeninfo (
    id serial PRIMARY KEY,
    examroomid integer,
    machinecode text,
    opentime timestamp
);

-- ExamPaperDAL -> ExamPaper
CREATE TABLE exampaper (
    id serial PRIMARY KEY,
    examid integer,
    examname text,
    expecteddifficulty double precision,
    paperid integer
);

-- ExamProblemsDAL -> ExamProblems
CREATE TABLE examproblems (
    id serial PRIMARY KEY,
    actualdifficulty double precision,
    examid integer,
    expecteddifficulty double precision,
    innerindex integer,
    kpid integer,
    paperid integer,
    problemid integer,
    score double precision
);

-- ExamRegisterConfigDAL -> ExamRegisterConfig
CREATE TABLE examregisterconfig (
    id serial PRIMARY KEY,
    examid integer,
    examname text,
    registerisopen integer
);

-- ExamRoomDAL -> ExamRoom
CREATE TABLE examroom (
    id serial PRIMARY KEY,
    adminname text,
    code text,
    computercount integer,
    computersforexamingcount integer,
    email text,
    examcenterid integer,
    examid integer,
    iprange text,
    location text,
    phone text,
    qq text,
    roomid integer,
    roomname text,
    schoolid integer
);

-- ExamRoom is read with its classroom's data (RoomName, Location, IPRange, ComputerCount, SchoolID: the
-- arrangement sizes rooms and names sessions by them); an exam room takes them from its classroom (RoomId) when written.
CREATE FUNCTION examroom_classroom() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE c classroom%ROWTYPE;
BEGIN
    SELECT * INTO c FROM classroom WHERE id = NEW.roomid;
    IF FOUND THEN
        NEW.roomname := COALESCE(NEW.roomname, c.roomname);
        NEW.location := COALESCE(NEW.location, c.location);
        NEW.iprange := COALESCE(NEW.iprange, c.iprange);
        NEW.computercount := COALESCE(NEW.computercount, c.computercount);
        NEW.schoolid := COALESCE(NEW.schoolid, c.schoolid);
    END IF;
    RETURN NEW;
END $$;
CREATE TRIGGER examroom_classroom BEFORE INSERT ON examroom FOR EACH ROW EXECUTE FUNCTION examroom_classroom();

-- ExamSessionDAL -> ExamSession
CREATE TABLE examsession (
    id serial PRIMARY KEY,
    actualstudentcount integer,
    completecount integer,
    endtime timestamp,
    examclasslist text,
    examid integer,
    examname text,
    examroomid integer,
    name text,
    roomname text,
    starttime timestamp,
    state integer,
    studentcount integer
);

-- ExamStudentDAL -> ExamStudent
CREATE TABLE examstudent (
    id serial PRIMARY KEY,
    addressdetail text,
    classid integer,
    classname text,
    companyname text,
    departname text,
    duty text,
    email text,
    examcenterid integer,
    examid integer,
    exampassword text,
    examroomid integer,
    examsessionid integer,
    gender integer,
    phone text,
    postcode text,
    realname text,
    roomid integer,
    schoolid integer,
    schoolname text,
    schoolparentid integer,
    studentnum text,
    testcardnum text,
    userid integer
);

-- GradeDAL -> Grade
CREATE TABLE grade (
    id serial PRIMARY KEY,
    gradecode integer,
    gradename text,
    schoolid integer
);

-- ImportInfoDAL -> ImportInfo
CREATE TABLE importinfo (
    id serial PRIMARY KEY,
    importerid integer,
    importtype integer,
    info text,
    isclosed integer,
    result integer,
    submittime timestamp
);

-- ImportPaperDAL -> ImportPaper
CREATE TABLE importpaper (
    id serial PRIMARY KEY,
    importinfoid integer,
    paperid integer
);

-- ImportProblemsDAL -> ImportProblem
CREATE TABLE importproblem (
    id serial PRIMARY KEY,
    changetype integer,
    importinfoid integer,
    problemid integer
);

-- InvigilationDAL -> Invigilator
CREATE TABLE invigilator (
    id serial PRIMARY KEY,
    examsessionid integer,
    invigilatorid integer
);

-- IP_BaseDAL -> IP_Base
CREATE TABLE ip_base (
    id serial PRIMARY KEY,
    ip_end text,
    ip_start text
);

-- JudgeDetailDAL -> JudgeDetail
CREATE TABLE judgedetails (
    id serial PRIMARY KEY,
    answersheetdetailid integer,
    answersheetid integer,
    disposed integer,
    examid integer,
    finalscore double precision,
    jgroupid integer,
    judgemode integer,
    judger integer,
    judgetime timestamp,
    judgetimes integer,
    kpid integer,
    probid integer,
    score double precision,
    starttime timestamp
);

-- JudgeGroupDAL -> JudgeGroup
CREATE TABLE judgegroup (
    id serial PRIMARY KEY,
    examid integer,
    groupleaderuserid integer,
    groupleaderusernameandrealname text,
    name text
);

-- JudgeGroupAndKpBindinfosDAL -> JudgeGroupAndKpBindinfos
CREATE TABLE judgegroupandkpbindinfos (
    id serial PRIMARY KEY,
    examid integer,
    judgegroupid integer,
    kpid integer,
    totalasdofkp integer
);

-- JudgeGroupAndUserBindinfosDAL -> JudgeGroupAndUserBindinfos
CREATE TABLE judgegroupanduserbindinfos (
    id serial PRIMARY KEY,
    allocatedtotalasd integer,
    comgroupname text,
    doneasd integer,
    donepercent integer,
    examid integer,
    isonline integer,
    judgegroupid integer,
    realname text,
    remainderpercent integer,
    userid integer,
    username text
);

-- JudgerAllocateDAL -> JudgerAllocate
CREATE TABLE judgerallocate (
    id serial PRIMARY KEY,
    donesize integer,
    examid integer,
    judgertype integer,
    realname text,
    tasksize integer,
    userid integer,
    username text
);

-- JudgerAndASDBindInfoDAL -> JudgerAndASDBindInfo
CREATE TABLE judgerandasdbindinfo (
    id serial PRIMARY KEY,
    asdid integer,
    examid integer,
    judgestate integer,
    judgetimes integer,
    userid integer
);

-- KPDAL -> KP
CREATE TABLE kp (
    id serial PRIMARY KEY,
    fullpath text,
    fullpathwithname text,
    kpcode text,
    kpname text,
    parentkpid integer,
    state integer DEFAULT 0
);

-- UserLogDAL -> Log
CREATE TABLE log (
    id serial PRIMARY KEY,
    clientip text,
    loginfo text,
    logtime timestamp,
    operation integer,
    userid text,
    usertype integer
);

-- NoticeDAL -> Notice
CREATE TABLE notice (
    id serial PRIMARY KEY,
    createtime timestamp,
    displayindex timestamp
);

-- OperationsDAL -> Operations
CREATE TABLE operations (
    id serial PRIMARY KEY,
    isleaf integer,
    ispartial integer,
    operationcode text,
    operationname text
);

-- OrgStudentsAuditDAL -> OrgStudentsAudit
CREATE TABLE orgstudentsaudit (
    id serial PRIMARY KEY,
    auditstate integer,
    examid integer,
    parentid integer,
    schoolid integer
);

-- OrgSumitInfoDAL -> OrgSubmitInfo
CREATE TABLE orgsubmitinfo (
    id serial PRIMARY KEY,
    centeraudit integer,
    examid integer,
    orgid integer,
    submitstate integer
);

-- PackageDAL -> Package
CREATE TABLE package (
    id serial PRIMARY KEY,
    desiv bytea,
    deskey text,
    downloadstate integer,
    downloadtime timestamp,
    examid integer,
    exampackagehashcode text,
    exampackagename text,
    exampackagesize integer,
    exampassword text,
    examresultpackagehashcode text,
    examresultpackagename text,
    examroomid integer,
    generatestate integer,
    importstate integer,
    isopen integer,
    localprikey text,
    localpubkey text,
    remotepubkey text,
    resultpackagesize bigint,
    uploadstate integer,
    uploadtime timestamp,
    userid integer,
    userpassword text
);

-- PaperDAL -> Paper
CREATE TABLE paper (
    id serial PRIMARY KEY,
    auditorname text,
    audittime timestamp,
    author text,
    createdtime timestamp,
    createrid integer,
    difficulty double precision,
    discrimination double precision,
    lasteditorid integer,
    lasteditorname text,
    lastedittime timestamp,
    metaid integer,
    papername text,
    paperparamid integer,
    paperscore double precision,
    papertype integer,
    state integer,
    usedtimes integer
);

-- PaperDetailsDAL -> PaperDetails
CREATE TABLE paperdetails (
    id serial PRIMARY KEY,
    difficulty double precision,
    innerindex integer,
    isobject integer,
    objectprobanswer text,
    paperid integer,
    problemid integer,
    problemscore double precision,
    probtypeid integer
);

-- PaperParamDAL -> PaperParamBasic: the schemes are kept in PaperParam, read and written through the view
-- PaperParamBasic (below), which adds the author's name the scheme list sorts by (PaperParamBLL.GetSortOrder).
CREATE TABLE paperparam (
    id serial PRIMARY KEY,
    authorid integer,
    createdtime timestamp,
    guid text,
    isvague integer,
    name text,
    paperparamsolution text,
    paperscore integer,
    paramtype integer,
    state integer,
    useageid integer,
    usedtimes integer
);

-- PaperStandardPropertyDAL -> PaperStandardProperty
CREATE TABLE paperstandardproperty (
    id serial PRIMARY KEY,
    author text,
    paperid integer
);

-- PersonalProblemLibDAL -> PersonalProblemLib
CREATE TABLE personalproblemlib (
    id serial PRIMARY KEY,
    category integer,
    createdtime timestamp,
    problemid integer,
    state integer,
    userid integer
);

-- ProblemDAL -> Problem
CREATE TABLE problem (
    id serial PRIMARY KEY,
    answer text,
    answerbin bytea,
    attachdata bytea,
    attachfilename text,
    auditadvice text,
    auditor text,
    audittime timestamp,
    author text,
    category text,
    classicallevel text,
    createdtime timestamp,
    createrid integer,
    difficulty double precision,
    difficultytext text,
    discrimination integer,
    donetime integer,
    downloadfileextensionname text,
    edustage text,
    exposaldate timestamp,
    filedcount integer,
    fingerprintcode text,
    fixpapername text,
    generatetimes integer,
    guid text,
    hasbeenaddedtolib integer,
    isuploadfilesamewithdownloadfile integer,
    itemcategory text,
    judgestandard bytea,
    judgestandardcount integer,
    judgestandardfilename text,
    kpids text,
    lastmodifyname text,
    lastmodifytime timestamp,
    modifieddifficulty double precision,
    modifieddiscrimination integer,
    paperid integer,
    problemfilename text,
    probtypeid integer,
    probtypename text,
    procontent bytea,
    procontenttext text,
    prodetail bytea,
    prodetailfilename text,
    rightcount integer,
    score integer,
    secrecy text,
    source text,
    state integer,
    teachdemand text,
    testrequirement text,
    uploadfileextensionname text,
    usageid integer,
    usedcount integer,
    wrongcount integer
);

-- ProblemAttachDAL -> ProblemAttach
CREATE TABLE problemattach (
    id serial PRIMARY KEY,
    filepath text,
    problemattachment bytea,
    problemid integer
);

-- ProblemContentDAL -> ProblemContent
CREATE TABLE problemcontent (
    id serial PRIMARY KEY,
    content bytea,
    downloadfileextensionname text,
    fingerprintcode text,
    isuploadfilesamewithdownloadfile integer,
    problemid integer,
    uploadfileextensionname text
);

-- ProblemExtendPropertiesDAL -> ProblemExtendProperties
CREATE TABLE problemextendproperties (
    id serial PRIMARY KEY,
    problemid integer
);

-- ProblemExtendPropertyTypeDAL -> ProblemExtendPropertyType
CREATE TABLE problemextendpropertytype (
    id serial PRIMARY KEY,
    extendpropertyname text
);

-- ProblemTypeDAL -> ProblemType
CREATE TABLE problemtype (
    id serial PRIMARY KEY,
    defaultjudgetype integer,
    inputtype integer,
    name text,
    rateofproblemtype double precision,
    state integer DEFAULT 0
);

-- RegisterDAL -> Register
CREATE TABLE register (
    id serial PRIMARY KEY,
    email text,
    examid integer,
    firstaudit integer,
    idcard text,
    image text,
    name text,
    orgcode text,
    parentorgid integer,
    phone text,
    qq text,
    secondaudit integer,
    sex integer
);

-- RegisterBackupDAL -> Register
CREATE TABLE registerbackup (
    id serial PRIMARY KEY,
    email text,
    examid integer,
    firstaudit integer,
    idcard text,
    image text,
    name text,
    orgcode text,
    parentorgid integer,
    phone text,
    qq text,
    secondaudit integer,
    sex integer
);

-- RegisterExamCenterBindDAL -> RegisterExamCenterBind
CREATE TABLE registerexamcenterbind (
    id serial PRIMARY KEY,
    examcenterid integer,
    examid integer,
    schoolid integer,
    sessiontimeid integer,
    studentscount integer
);

-- RoleInfosDAL -> RoleInfos
CREATE TABLE roleinfos (
    id serial PRIMARY KEY,
    createtime timestamp,
    enabled integer,
    ispartial integer,
    rolename text,
    roletype integer
);

-- RoleOperationBindInfosDAL -> RoleOperationBindInfos
CREATE TABLE roleoperationbindinfos (
    id serial PRIMARY KEY,
    operationid integer,
    roleid integer
);

-- SchoolDAL -> School (ids from comgroup's sequence: ComGroupBLL.Create stores a school under its group's id)
CREATE TABLE school (
    id integer PRIMARY KEY DEFAULT nextval('comgroup_id_seq'),
    address text,
    code text,
    compenentauthoritiescode text,
    email text,
    groupid integer,
    holdtypecode text,
    homepage text,
    name text,
    phone text,
    principalname text,
    qq text,
    regioncode text
);

-- Seed rows: the school itself in the school version (group 1 and school 1: CClassBLL keeps every class
-- under school 1, ComGroupBLL.RetrieveSchoolName/UpdateSchoolName read and write group 1).
INSERT INTO comgroup (id, name, code, group_flag, parent_id, path, areacode, status) VALUES
    (1, '本校', 'S0001', 0, 0, '>0>', '110101', 0);
INSERT INTO school (id, groupid, name, code, regioncode, compenentauthoritiescode, holdtypecode) VALUES
    (1, 1, '本校', 'S0001', '110101', '0', '0');
DO $$ BEGIN PERFORM setval(pg_get_serial_sequence('comgroup', 'id'), 1); END $$;

-- SchoolAttachToExamcenterDAL -> SchoolAttachToExamcenter
CREATE TABLE schoolattachtoexamcenter (
    id serial PRIMARY KEY,
    examcenterid integer,
    examid integer,
    schoolid integer,
    sessiontimeid integer,
    studentscount integer
);

-- SchoolExamScoreInfoDAL -> SchoolExamScoreInfo
CREATE TABLE schoolexamscoreinfo (
    id serial PRIMARY KEY,
    avarage double precision,
    examid integer,
    rank integer,
    schoolid integer,
    scoredistribution text,
    studentscount integer
);

-- ScoreStaticsDAL -> ScoreStatisticsResult
CREATE TABLE scorestatisticsresult (
    id serial PRIMARY KEY,
    examid integer, -- ScoreStaticsDAL.ExecKpStatistics writes, ScoreStaticsBLL.GetKpRate reads by exam
    groupid integer, -- and by school or class (null: the whole exam)
    kpcompletionscoringavg double precision,
    kpeasyscoringavg double precision,
    kpgeneralscoringavg double precision,
    kphardscoringavg double precision,
    kpid integer,
    kpjudgescoringavg double precision,
    kpmrqscoringavg double precision,
    kpoperatescoringavg double precision,
    kpradioscoringavg double precision,
    kpresumescoringavg double precision,
    kpscoringavg double precision,
    kptotalscore double precision,
    kptypescoring double precision
);

-- SessionTimeDAL -> SessionTime
CREATE TABLE sessiontime (
    id serial PRIMARY KEY,
    endtime timestamp,
    examid integer,
    starttime timestamp
);

-- StudentUserAndClassBindinfoDAL -> StudentUserAndClassBindinfo
CREATE TABLE studentuserandclassbindinfo (
    id serial PRIMARY KEY,
    changeflag integer,
    classid integer,
    userid integer
);

-- SubjectDAL -> SubjectInfo
CREATE TABLE subjectinfo (
    id serial PRIMARY KEY
);

-- SubScoreDAL -> SubScore
CREATE TABLE subscore (
    id serial PRIMARY KEY,
    datetime timestamp,
    idcardnumber text,
    name text,
    orgid integer,
    passed integer,
    passscore double precision,
    score double precision
);

-- SubScoreExportDAL -> SubScoreExportInfo
CREATE TABLE subscoreexportinfo (
    id serial PRIMARY KEY,
    exporttime timestamp,
    idcard text,
    subpasstime timestamp
);

-- SystemSettingDAL -> SystemSettings
CREATE TABLE systemsettings (
    id serial PRIMARY KEY,
    cfgname text,
    cfgvalue text
);

-- UniPaperSolutionDAL -> UniPaper
CREATE TABLE unipaper (
    id serial PRIMARY KEY,
    examid integer,
    israndomorder integer,
    paperscollection text,
    paperscount integer
);

-- StudentUserDAL -> StudentUser, UserInfoDAL`1 -> UserInfo, UserInfoDAL`1 -> TeacherUser, UserInfoDAL`1 -> StudentUser, TeacherUserDAL`1 -> UserInfo, TeacherUserDAL`1 -> TeacherUser, TeacherUserDAL`1 -> StudentUser
CREATE TABLE userinfo (
    id serial PRIMARY KEY,
    active_flag integer,
    changeflag integer,
    classid integer,
    classid_cur integer,
    classname text,
    classrefinfo integer,
    currentlogindate timestamp,
    deletedonimporting integer,
    gender integer,
    gradeid integer,
    gradeid_cur integer,
    gradename text,
    group_id integer,
    hassettedjudger integer,
    lastlogindate timestamp,
    loginnum integer,
    ngroup_id integer,
    password text,
    permision bytea,
    personnumber text,
    randomtype text,
    realname text,
    regdate timestamp,
    roleids text,
    rolenames text,
    schoolcode text,
    schoolname text,
    type integer,
    username text
);

-- UserRoleRangeBindInfosDAL -> UserRoleRangeBindInfos
CREATE TABLE userrolerangebindinfos (
    id serial PRIMARY KEY,
    rangeid integer,
    rangepath text,
    rangetype integer,
    roleid integer,
    userid integer
);

-- WordImportDAL -> WordProblem
CREATE TABLE wordproblem (
    id serial PRIMARY KEY,
    answer bytea,
    answertext text,
    attachfilename text,
    auditor text,
    author text,
    difficulty double precision,
    downloadfileex text,
    extendinfo text,
    filedownupsame integer,
    fingerprintcode text,
    importerid integer,
    ispaper integer,
    judgestandard bytea,
    judgestandardtext text,
    kpcodes text,
    papername text,
    paperscore double precision,
    proattach bytea,
    procontent bytea,
    procontenttext text,
    protypename text,
    uploadfileex text
);

-- An exam's own rows go with it when the exam row is deleted (restore loads the tables with the keys deferred). The roster
-- (examstudent) has no key: the centre's package import writes it before the exam (PackageMgr.ImportExamPackage).
ALTER TABLE ambiguousdetails ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE answersheet ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE answersheetdetail ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE bigexamadmin ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE centerexamlog ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examcenter ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examfee ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examidentityuserbindinfos ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examkp ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE exampaper ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examproblems ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examregisterconfig ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examroom ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE examsession ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgedetails ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgegroup ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgegroupandkpbindinfos ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgegroupanduserbindinfos ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgerallocate ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE judgerandasdbindinfo ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE orgstudentsaudit ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE orgsubmitinfo ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE package ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE register ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE registerbackup ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE registerexamcenterbind ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE schoolattachtoexamcenter ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE schoolexamscoreinfo ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE scorestatisticsresult ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE sessiontime ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;
ALTER TABLE unipaper ADD FOREIGN KEY (examid) REFERENCES examinfo ON DELETE CASCADE DEFERRABLE;

-- Views: entities the data layer reads but never writes, joined from the tables above (one view each).

-- View AnswerSheetWithUserInfo (ScoreStaticsBLL statistics): the students' answer sheets of an exam, by exam, class and school (GroupID).
CREATE VIEW answersheetwithuserinfo AS
SELECT a.userid AS studentid, a.examstate, a.ismanulsubmit, a.objectivescore AS objscore, a.subjectivescore AS subscore,
       CAST(a.paperscore AS integer) AS paperscore, a.examid, a.classid, a.schoolid AS groupid, u.realname, u.username
FROM answersheet a JOIN userinfo u ON u.id = a.userid;

-- View AnswerSheetDetailWithSheetAndExamInfo (JudgeExamBLL task lists): answer details with their sheet's state, the exam's marking state and the latest marker.
CREATE VIEW answersheetdetailwithsheetandexaminfo AS
SELECT d.id, d.answersheetid AS sheetid, d.examid, d.probid, j.judger, d.score, d.judgestate AS detailjudgestate,
       d.isobject, d.hassubmit, a.examstate, e.judgestate AS examjudgestate
FROM answersheetdetail d
JOIN answersheet a ON a.id = d.answersheetid
JOIN examinfo e ON e.id = d.examid
LEFT JOIN LATERAL (SELECT jd.judger FROM judgedetails jd WHERE jd.answersheetdetailid = d.id ORDER BY jd.id DESC LIMIT 1) j ON true;

-- View AnswerSheetDetailWithKpId (ScoreStaticsBLL error details): each answer detail of an exam with its problem and knowledge point.
CREATE VIEW answersheetdetailwithkpid AS
SELECT d.probid AS proid, d.kpid, d.hassubmit, d.score, d.problemscore, d.examid
FROM answersheetdetail d;

-- View TestedProblemIDAndHardRateInfo (ScoreStaticsBLL.GetInfos): per exam and problem, the share of the full score not reached in the handed-in answers.
CREATE VIEW testedproblemidandhardrateinfo AS
SELECT d.examid, d.probid, 1 - AVG(COALESCE(d.score, 0) / NULLIF(d.problemscore, 0)) AS hardrate
FROM answersheetdetail d WHERE d.hassubmit = 1
GROUP BY d.examid, d.probid;

-- View StudentUserAndClassBindinfo_View (StudentUserAndClassBindinfoBLL.RetrieveContainHistoryStudent): every class membership, past ones too, with the student's data and the class's school.
CREATE VIEW studentuserandclassbindinfo_view AS
SELECT b.id, b.userid, b.classid, b.changeflag, c.schoolid, u.realname, u.personnumber, u.gender, u.type
FROM studentuserandclassbindinfo b
JOIN userinfo u ON u.id = b.userid
LEFT JOIN classe c ON c.id = b.classid;

-- View ExamStudentDetailInfo (StudentUserBLL.ExportExamStudent): an exam's students with their exam, centre, room and session names and the session times.
CREATE VIEW examstudentdetailinfo AS
SELECT e.id, e.examid, e.examcenterid, c.name AS examcentername, x.examname, COALESCE(e.examroomid, e.roomid) AS examroomid,
       r.roomname AS examroomname, e.examsessionid, s.name AS examsessionname, s.starttime, s.endtime,
       e.schoolid, e.realname, e.studentnum, e.testcardnum, e.exampassword, e.userid
FROM examstudent e
JOIN examinfo x ON x.id = e.examid
LEFT JOIN examcenter c ON c.id = e.examcenterid
LEFT JOIN examroom r ON r.id = COALESCE(e.examroomid, e.roomid)
LEFT JOIN examsession s ON s.id = e.examsessionid;

-- View Prob_KP (problem counts per knowledge point, KPBLL.CheckUsed): one row per problem (id is the problem's id) and knowledge point of its comma-separated KPIDs.
CREATE VIEW prob_kp AS
SELECT k.id, k.kpid, k.difficulty, k.problemtypeid, k.state
FROM (SELECT p.id, p.difficulty, p.probtypeid AS problemtypeid, p.state,
             CASE WHEN btrim(t.code) ~ '^[0-9]+$' THEN CAST(btrim(t.code) AS integer) END AS kpid
      FROM problem p CROSS JOIN LATERAL unnest(string_to_array(p.kpids, ',')) AS t(code)) k
WHERE k.kpid IS NOT NULL;

-- View PaperProblem (PaperGenerating): the audited problems a paper is drawn from (id is the problem's id; ItemType is its type), one row per knowledge point.
CREATE VIEW paperproblem AS
SELECT p.id, p.id AS problemid, p.probtypeid AS problemtypeid, p.probtypeid AS itemtype, k.kpid, p.difficulty,
       p.answer AS objectanswer, t.defaultjudgetype, CAST(p.score AS double precision) AS score
FROM problem p
LEFT JOIN prob_kp k ON k.id = p.id
LEFT JOIN problemtype t ON t.id = p.probtypeid
WHERE p.state = 0;

-- View PaperParamBasic (PaperParamDAL): the schemes of PaperParam with their author's real name (AuthorName).
CREATE VIEW paperparambasic AS
SELECT p.*, (SELECT u.realname FROM userinfo u WHERE u.id = p.authorid) AS authorname
FROM paperparam p;

-- View Role (UserBLL role checks and names): the roles kept in RoleInfos.
CREATE VIEW role AS
SELECT id, rolename FROM roleinfos;

-- View Operation (AuthorizationBLL.Retrieve): the operations (permissions) kept in Operations.
CREATE VIEW operation AS
SELECT id, operationname, operationcode FROM operations;

-- Settings rows the system reads at start (SystemSettingsBLL.Enum_Key), with their default values.
INSERT INTO systemsettings (cfgname, cfgvalue) VALUES
    ('HardCoefficientKey', '0.3'),
    ('GeneralCoefficientKey', '0.7'),
    ('ExceptionalRateKey', '0.85'),
    ('WellRateKey', '0.75'),
    ('MCQ_NotExactlyRight_ScoreRateKey', '0.5'),
    ('GeneralRateKey', '0.6'),
    ('ThreSholdRateKey', '0.1'),
    ('ObjectiveItemAutoGradeOnExcerciseModeKey', '1'),
    ('ChangePCMostTimesKey', '3'),
    ('IfLimitIPInExamSessionKey', '0'),
    ('IfLimitIPOnLoginKey', '0'),
    ('BackUpPathKey', ''),
    ('BackUpTimeSpanKey', '24'),
    ('AllowStudentCountOnFreeExamKey', '100'),
    ('ContainsAbsentScoreKey', '0'),
    ('NumberOfCopiesOfGeneratedPapersOnAheadOfExersiceKey', '10'),
    ('AllowTheTimeInAdvanceKey', '15'),
    ('SystemModeKey', '0'),
    ('CenterIPKey', '127.0.0.1'),
    ('CenterPortKey', '80'),
    ('SampleSizeKey', '1000'),
    ('IsDBUsingKey', 'true'),
    ('BackUpTimeKey', '-'),
    ('AcademicYearStartMonthKey', '9'),
    ('AcademicYearEndMonthKey', '7'),
    ('NumberOfJudgersPerASDKey', '1'),
    ('SmtpHost', '127.0.0.1'),
    ('SmtpUser', 'sender@mail.example'),
    ('SmtpPassword', ''),
    ('Note', ''),
    ('MinVersion', '');

-- Procedure Proc_ReviseStudentCurrentClass (AcademicYearBLL.ReviseStudentCurrentClassByCurrentAcademicYear):
-- a student bound to a class of the current academic year gets that class (the latest bind) and its grade as current class and grade.
CREATE PROCEDURE proc_revisestudentcurrentclass()
LANGUAGE sql AS $$
UPDATE userinfo u SET classid_cur = cur.classid, gradeid_cur = cur.gradeid
FROM (SELECT DISTINCT ON (b.userid) b.userid, c.id AS classid, c.gradeid
      FROM studentuserandclassbindinfo b
      JOIN classe c ON c.id = b.classid
      JOIN academicyear a ON a.id = c.academicyearid AND a.iscurrent = 1
      ORDER BY b.userid, b.id DESC) cur
WHERE u.id = cur.userid AND u.type = 0
  AND (u.classid_cur IS DISTINCT FROM cur.classid OR u.gradeid_cur IS DISTINCT FROM cur.gradeid);
$$;

-- Procedure proc_calTotalSocre(examid) (AnswerSheetBLL.CalculateTotalScore): each answer sheet of the exam gets its
-- objective and subjective scores summed from its details (a kind without details keeps its score) and their total.
CREATE PROCEDURE proc_caltotalsocre(p_examid integer)
LANGUAGE sql AS $$
UPDATE answersheet a SET objectivescore = COALESCE(d.obj, a.objectivescore),
                         subjectivescore = COALESCE(d.subj, a.subjectivescore),
                         totalscore = COALESCE(d.obj, a.objectivescore, 0) + COALESCE(d.subj, a.subjectivescore, 0)
FROM (SELECT answersheetid,
             SUM(score) FILTER (WHERE isobject = 1) AS obj,
             SUM(score) FILTER (WHERE isobject = 0) AS subj
      FROM answersheetdetail WHERE examid = p_examid GROUP BY answersheetid) d
WHERE a.id = d.answersheetid AND a.examid = p_examid;
$$;

-- An answer sheet takes its examinee's ID card (IDCardNumber) from the exam's roster (ExamStudent.StudentNum) when it is
-- made: SetScore and ExamBLL.ExportExamScore find the practical scores (SubScore) by it.
CREATE FUNCTION answersheet_idcard() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    NEW.idcardnumber := COALESCE(NEW.idcardnumber,
        (SELECT e.studentnum FROM examstudent e WHERE e.examid = NEW.examid AND e.userid = NEW.userid ORDER BY e.id LIMIT 1));
    RETURN NEW;
END $$;
CREATE TRIGGER answersheet_idcard BEFORE INSERT ON answersheet FOR EACH ROW EXECUTE FUNCTION answersheet_idcard();

-- Procedure SetScore(examid) (AnswerSheetDAL.SP.SetScore, AnswerSheetBLL.CopyScore): copies each examinee's latest
-- practical score (SubScore, by ID card) into the exam's answer sheets as subjective score and practical pass flag.
CREATE PROCEDURE setscore(p_examid integer)
LANGUAGE sql AS $$
UPDATE answersheet a SET subjectivescore = s.score, subpassed = s.passed
FROM (SELECT DISTINCT ON (idcardnumber) idcardnumber, score, passed
      FROM subscore ORDER BY idcardnumber, id DESC) s
WHERE a.examid = p_examid AND a.idcardnumber = s.idcardnumber;
$$;

-- Procedure Proc_UpdateSGCNameOfExamStudent(examid) (ExamStudentBLL.UpdateExamStudentSGCName): fills the exam's students'
-- school name (from their school) and class name (grade name followed by class name, from their class).
CREATE PROCEDURE proc_updatesgcnameofexamstudent(p_examid integer)
LANGUAGE sql AS $$
UPDATE examstudent e SET
    schoolname = COALESCE((SELECT s.name FROM school s WHERE s.id = e.schoolid),
                          (SELECT g.name FROM comgroup g WHERE g.id = e.schoolid), e.schoolname),
    classname = COALESCE((SELECT COALESCE(gr.gradename, '') || c.classname
                          FROM classe c LEFT JOIN grade gr ON gr.id = c.gradeid WHERE c.id = e.classid), e.classname)
WHERE e.examid = p_examid;
$$;

-- Seed row: the first administrator account (staff account, enabled; password admin123 stored as its MD5, as UserBLL.Login accepts).
INSERT INTO userinfo (username, password, realname, type, active_flag, loginnum, regdate) VALUES
    ('admin', '0192023a7bbd73250516f069df18b500', '系统管理员', 1, 0, 0, now());

-- Users and permissions (UserBLL, TeacherUserBLL, OperationsBLL, UserRoleRangeBindInfosBLL).
-- Accounts are written without a state (UserBLL.Create, TeacherUserBLL.Create, the teacher import), while login and
-- the user lists leave out only deleted accounts (Active_Flag <> 2): a new account starts enabled.
ALTER TABLE userinfo ALTER COLUMN active_flag SET DEFAULT 0;
-- Rows that TeacherUserDAL writes without a type (the teacher import from Excel) are teachers.
ALTER TABLE userinfo ALTER COLUMN type SET DEFAULT 1;
-- The permission tree: an id is the Enum_Operations value, the permission code has one character per row in id order,
-- OperationCode is the path of ids from the root 0, joined by '>'.
INSERT INTO operations (id, operationname, operationcode, isleaf, ispartial) VALUES
    (1, '查看所有考试', '0>7>1', 1, 0),
    (2, '查看考场', '0>7>2', 1, 0),
    (3, '自主练习模式', '0>3', 1, 0),
    (4, '管理指定考试', '0>7>4', 1, 1),
    (5, '管理考场及考场分配', '0>7>5', 1, 0),
    (6, '监控考试及管理试卷', '0>7>6', 1, 0),
    (7, '考试管理', '0>7', 0, 0);
ALTER SEQUENCE operations_id_seq RESTART WITH 8;

-- Registration audit (RegisterBLL.Add, OrgStudentsAuditBLL.SubmitAudit): a registration from the form is written without
-- an audit state and waits for the unit's audit (Unaudited 0), as the import writes it (Committed 0).
ALTER TABLE register ALTER COLUMN firstaudit SET DEFAULT 0;
ALTER TABLE register ALTER COLUMN secondaudit SET DEFAULT 0;
